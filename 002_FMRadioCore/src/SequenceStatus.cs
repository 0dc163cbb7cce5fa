/*
 * Internal enum tagging an entry as deleted, inserted or unchanged.
 */
namespace FMRadio.Core
{
    internal enum SequenceStatus
    {
        Deleted = 0,
        Inserted = 1,
        NoChange = 2,
    }
}
