// Stand-in for the host program's core library (Engkoo.Ehc.Core): the signed-in user, the
// notebook data classes, and SqlCeHelper, whose local database is kept in memory for the process.
using System;
using System.Collections.Generic;

namespace Engkoo.Ehc.Core
{
    public class UserInfo
    {
        public string CID;
        public string FirstName;
        public string LastName;
        public string AccessToken;
        public string RefreshToken;
        public bool IsLogin;
    }

    public class NotebookData
    {
        public class NotebookUnit
        {
            public string GUID;
            public string DisplayName;
            public DateTime CreateTime;
            public DateTime LastModifiedTime;
            public string LastModifiedDevice;
            public bool DeletedFlag;
            public List<WordUnit> Words;
        }

        public class WordUnit
        {
            public string HeadWord;
            public string Note;
            public DateTime AddTime;
            public DateTime LastModifiedTime;
            public bool DeletedFlag;
        }
    }

    public static class SqlCeHelper
    {
        private static readonly Dictionary<string, UserInfo> _users = new Dictionary<string, UserInfo>();
        private static readonly List<NotebookData.NotebookUnit> _notebooks = new List<NotebookData.NotebookUnit>();

        /// <summary>
        /// Null when no row has this CID. Rows are handed out as copies, as a database would.
        /// </summary>
        public static UserInfo GetUserInfo_Cid(string cid)
        {
            lock (_users)
            {
                return _users.ContainsKey(cid) ? Copy(_users[cid]) : null;
            }
        }

        public static void InsertUserInfo_Item(UserInfo user)
        {
            lock (_users)
            {
                _users.Add(user.CID, Copy(user));
            }
        }

        public static void UpdateUserInfo_LoginStatus(UserInfo user)
        {
            lock (_users)
            {
                _users[user.CID].IsLogin = user.IsLogin;
            }
        }

        /// <summary>
        /// Sets the named column, such as AccessToken, of the user's row.
        /// </summary>
        public static void UpdateUserInfo_Column(string cid, string column, string value)
        {
            lock (_users)
            {
                typeof(UserInfo).GetField(column).SetValue(_users[cid], value);
            }
        }

        public static List<NotebookData.NotebookUnit> GetNotebookUnitsFromDB()
        {
            lock (_notebooks)
            {
                return new List<NotebookData.NotebookUnit>(_notebooks);
            }
        }

        /// <summary>
        /// Replaces the notebook with the same GUID, or adds it when there is none.
        /// </summary>
        public static void UpdateNotebookUnitOrNewWordList_Item(NotebookData.NotebookUnit notebook)
        {
            lock (_notebooks)
            {
                int index = _notebooks.FindIndex(n => n.GUID == notebook.GUID);
                if (index < 0)
                {
                    _notebooks.Add(notebook);
                }
                else
                {
                    _notebooks[index] = notebook;
                }
            }
        }

        private static UserInfo Copy(UserInfo user)
        {
            return new UserInfo
            {
                CID = user.CID,
                FirstName = user.FirstName,
                LastName = user.LastName,
                AccessToken = user.AccessToken,
                RefreshToken = user.RefreshToken,
                IsLogin = user.IsLogin
            };
        }
    }
}
