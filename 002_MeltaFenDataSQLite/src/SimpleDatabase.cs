/*
 * Keeps a key-value store in one table named simpleTable, with a text primary key column "key" and
 * a text column "value". The constructor opens or creates the database file and creates the table
 * if it is absent. Writes use INSERT OR REPLACE, so setting an existing key overwrites its value.
 * Reads select the value column for one key and return it either as text or parsed as a 32-bit
 * integer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace MeltaFen.Data.SQLite
{
    /// <summary>
    /// 表名为simpleTable的数据库
    /// </summary>
    public class SimpleDatabase
    {
        private SQLite sqlite = null;
        private string tableName = "simpleTable";

        public SimpleDatabase(string databaseFileName,string password=null)
        {
            sqlite = new SQLite(databaseFileName, password);
            // With autoIncrement false, "key" becomes a TEXT PRIMARY KEY, so each key has at most
            // one row; this is what lets SetValue replace.
            sqlite.CreateTableIfNotExists(tableName, "key", false, "value");

        }
        public void SetValue(string key, string value)
        {
            List<string> colums, values;
            colums = new List<string>() { "key", "value" };
            values = new List<string>() { key, value };
            // Insert quotes the values list in place, so both lists are built fresh on every call.
            sqlite.Insert(tableName, colums, values);

        }
        /// <summary>
        /// 获得键值
        /// </summary>
        /// <param name="key">键</param>
        /// <returns></returns>
        private string GetValue(string key)
        {
            // The key is quoted with single quotes doubled, e.g. O'Neil becomes 'O''Neil'. An
            // absent key makes Select throw ApplicationException.
            return sqlite.Select(tableName, "value", "key='" + (key ?? string.Empty).Replace("'", "''") + "'");
        }

        /// <summary>
        /// 获得键值，并转换为整数
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public int GetIntValue(string key)
        {
            string value = GetValue(key);
            try
            {
                // "42" returns 42. A value outside the Int32 range raises OverflowException, which
                // is not caught here.
                return int.Parse(value);
            }
            catch(ArgumentNullException e)
            {
                throw new ArgumentNullException("key", string.Format("键值为空，不是整数\n原始信息：{0}", e.Message));
            }
            catch(FormatException e)
            {
                throw new FormatException(string.Format("键值内容{0}不是整数，无法转换\n原始信息：{1}",value,e.Message));
            }
        }

        public string GetStringValue(string key)
        {
            return GetValue(key);
        }
    }

}
