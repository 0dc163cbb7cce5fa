/*
 * Checks that IOUtility.FenmeBexDir searches upward from the test assembly's folder. It is null
 * while no FenmeBex.exe exists there, and it reports the folder two levels up once that file is
 * created.
 */
using System.IO;
using FMRadio.Core;
using Xunit;

namespace Tests
{
    public class IOUtilityTests
    {
        [Fact]
        public void FenmeBexDirFindsTheFolderThatHoldsTheHostProgramGoingUp()
        {
            string assemblyDir = Path.GetDirectoryName(typeof(IOUtility).Assembly.Location);
            string hostDir = Path.GetDirectoryName(Path.GetDirectoryName(assemblyDir));
            Assert.Null(IOUtility.FenmeBexDir);

            string host = Path.Combine(hostDir, "FenmeBex.exe");
            File.WriteAllText(host, "");
            try
            {
                // The property's value may end in '/', so it is trimmed before it is compared with
                // the bare directory name.
                Assert.Equal(hostDir, IOUtility.FenmeBexDir.TrimEnd('/'));
            }
            finally
            {
                File.Delete(host);
            }
        }
    }
}
