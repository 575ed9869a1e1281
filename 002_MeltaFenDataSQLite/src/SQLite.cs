/*
 * Wraps one open SQLite connection and one shared command object, and builds SQL text from the
 * strings it is given. The constructor registers the PinYin collation, creates the file if it is
 * missing, and opens the connection. All writes go through ExecuteNonQuery, which reuses the
 * shared command. BeginTransaction and CommitTransaction set a flag that makes ExecuteNonQuery
 * roll back when a statement fails, so a failed step inside AddColumns undoes the earlier ones.
 * Select uses a separate command and returns the first column of the first row. GetDataTable
 * returns the whole result.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;
using System.Text;
using System.Collections.Generic;

namespace MeltaFen.Data.SQLite
{
    public class SQLite
    {
        /// <summary>
        /// 数据库连接
        /// </summary>
        private SQLiteConnection sqliteConnection = new SQLiteConnection();

        /// <summary>
        /// 数据库命令
        /// </summary>
        private SQLiteCommand sqliteCommand = new SQLiteCommand();

        /// <summary>
        /// 数据库事务
        /// </summary>
        private DbTransaction dbTransaction = null;

        /// <summary>
        /// 数据库事务是不是打开状态
        /// 数据库处理时事务打开，则当发生异常时，回滚数据
        /// </summary>
        private bool transactionOn = false;

        /// <summary>
        /// 对特定数据库进行连接
        /// </summary>
        /// <param name="databaseFileName">数据库文件名</param>
        /// <param name="password">密码</param>
        public SQLite(string databaseFileName,string password=null)
        {
            //注册拼音函数
            SQLiteFunction.RegisterFunction(typeof(SQLiteCollationPinYin));

            //如果database文件未找到,则创建一个数据库文件
            if (!File.Exists(databaseFileName))
            {
                // This creates an empty database file. An existing file is left as it is.
                SQLiteConnection.CreateFile(databaseFileName);
            }

            SQLiteConnectionStringBuilder scsb = new SQLiteConnectionStringBuilder();
            scsb.DataSource = databaseFileName;
            // A null password leaves Password out of the connection string.
            if(password != null)
                scsb.Password = password;

            //数据库连接字符串
            sqliteConnection.ConnectionString = scsb.ToString();

            //打开数据库
            try
            {
                sqliteConnection.Open();
            }
            catch (Exception)
            {
                // The original exception is not attached, so callers see only this message.
                throw new ApplicationException("MeltaFen.Data.SQLite：数据库打开失败");
            }
            
            //执行数据库命令连接到数据库连接
            sqliteCommand.Connection = sqliteConnection;
        }
        /// <summary>
        /// 创建数据表
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnNames"></param>
        public void CreateTableIfNotExists(string tableName,string primaryKeyName,bool autoIncrement, params string[] columnNames)
        {
            //检查columnNames是否合法
            if (columnNames == null)
            {
                // At least one non-key column is required.
                throw new ArgumentException("MeltaFen.Data.SQLite.CreateTableIfNotExists：参数列表为null");
            }
            else if (columnNames.Length == 0)
            {
                throw new ArgumentException("MeltaFen.Data.SQLite.CreateTableIfNotExists：空白参数列表");
            }

            //构造SQL CREATE TABLE语句
            StringBuilder sbSQL = new StringBuilder();
            // IF NOT EXISTS leaves an existing table untouched, even if its columns differ. For
            // example, ("t","id",true,"name") builds CREATE TABLE IF NOT EXISTS t ( id INTEGER
            // PRIMARY KEY AUTOINCREMENT , name TEXT).
            sbSQL.Append(string.Format("CREATE TABLE IF NOT EXISTS {0} ( ",tableName));

            if(autoIncrement)
            {
                sbSQL.Append(string.Format("{0} INTEGER PRIMARY KEY AUTOINCREMENT ", primaryKeyName));
            }
            else
            {
                sbSQL.Append(string.Format("{0} TEXT PRIMARY KEY ", primaryKeyName));
            }
            
            foreach (string columnName in columnNames)
            {
                sbSQL.Append(string.Format(", {0} TEXT",columnName));
            }

            sbSQL.Append(")");
            ExecuteNonQuery(sbSQL.ToString());

        }

        /// <summary>
        /// 添加记录
        /// </summary>
        /// <param name="columnNames"></param>
        /// <param name="values"></param>
        /// <param name="tableName"></param>
        public void Insert(string tableName,List<string> columnNames,List<string> values)
        {
            //将values中数值用单引号引起来
            for (int i = 0; i < values.Count; i++)
            {
                // This overwrites the caller's list: afterwards it holds the quoted strings. A
                // null value becomes ''.
                values[i] = "'" + (values[i] ?? string.Empty).Replace("'", "''") + "'";
            }

            // Column names and values are paired by position, so both lists must have the same
            // count or SQLite rejects the statement.
            string columns = string.Join(", ", columnNames.ToArray());
            string vals = string.Join(", ", values.ToArray());
            StringBuilder sbSQL = new StringBuilder();
            // On a primary key conflict, REPLACE deletes the old row and inserts the new one.
            // Columns not listed lose their old values.
            sbSQL.Append("INSERT OR REPLACE INTO ").Append(tableName).Append("(").Append(columns).Append(") VALUES(").Append(vals).Append(")");

            ExecuteNonQuery(sbSQL.ToString());
        }

        /// <summary>
        /// 更新
        /// 判定条件condition为空时更新全表
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="columnNames">修改行名</param>
        /// <param name="values">修改值</param>
        /// <param name="condition">更新条件</param>
        public void Update(string tableName,List<string> columnNames,List<string> values, string condition = null)
        {
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append(string.Format("UPDATE {0} SET ",tableName));
            // The loop stops one short so the last pair is written without a trailing comma. For
            // ["a","b"] and ["1","2"] this builds UPDATE t SET a = '1', b = '2'. An empty
            // columnNames list makes the index -1 and throws.
            for (int i = 0; i < columnNames.Count - 1; i++)//小于count-1的参数后都匹配逗号
            {
                sbSQL.Append(string.Format("{0} = '{1}', ", columnNames[i], (values[i] ?? string.Empty).Replace("'", "''")));
            }
            // The condition is inserted as raw SQL text. When it is null, every row is updated.
            if (condition != null)
            {
                sbSQL.Append(string.Format("{0} = '{1}' WHERE {2}", columnNames[columnNames.Count - 1], (values[values.Count - 1] ?? string.Empty).Replace("'", "''"), condition));
            }
            else
            {
                sbSQL.Append(string.Format("{0} = '{1}'", columnNames[columnNames.Count - 1], (values[values.Count - 1] ?? string.Empty).Replace("'", "''")));
            }
            ExecuteNonQuery(sbSQL.ToString());
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="condition">条件模式串</param>
        public void Delete(string tableName,string condition)
        {
            // The condition is inserted as raw SQL. A null condition leaves "WHERE " with nothing
            // after it, so the statement fails.
            string sql = string.Format("DELETE FROM {0} WHERE {1}",tableName,condition);
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="columnName">选择的列名</param>
        /// <param name="condition">查询条件</param>
        /// <param name="tableName">表名</param>
        /// <returns></returns>
        public string Select(string tableName,string columnName,string condition)
        {
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append(string.Format("SELECT {0} FROM {1} WHERE {2}", columnName, tableName, condition));

            // A separate command is used here, so the shared command's text is not overwritten by
            // the query.
            using SQLiteCommand dbCommand = new SQLiteCommand();
            dbCommand.Connection = sqliteConnection;
            dbCommand.CommandText = sbSQL.ToString();
            using SQLiteDataReader dbReader = dbCommand.ExecuteReader();
            if (dbReader.Read())
            {
                // Only the first column of the first row is read. Convert.ToString turns a
                // database NULL into an empty string.
                string rlt = Convert.ToString(dbReader.GetValue(0));
                dbReader.Close();
                return rlt;
            }
            else
            {
                dbReader.Close();
                throw new ApplicationException("MeltaFen.Data.SQLite.Select：读取不到值");
            }
        }

        /// <summary>
        /// 判定表是否存在
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool TableExists(string tableName)
        {
            //查询是否存在表
            sqliteCommand.CommandText = string.Format("SELECT COUNT(*) FROM sqlite_master WHERE TYPE = 'table' AND NAME='{0}'", (tableName ?? string.Empty).Replace("'", "''"));
            // COUNT(*) is 0 or 1 here. The name comparison is an exact, case-sensitive match
            // against the name stored in sqlite_master.
            if (Convert.ToInt16(sqliteCommand.ExecuteScalar()) == 0)
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// 获得一个结果集表
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <returns>DataTable</returns>
        public DataTable GetDataTable(string sql)
        {
            // This overwrites the shared command's text, just as ExecuteNonQuery does.
            sqliteCommand.CommandText = sql;
            SQLiteDataAdapter dbAdapter = new SQLiteDataAdapter(sqliteCommand);
            DataTable resultTable = new DataTable();
            try
            {
                dbAdapter.Fill(resultTable);
            }
            catch(System.Data.SQLite.SQLiteException e)
            {
                // The new exception adds the SQL text to the message and keeps the original as its
                // inner exception.
                throw new System.Data.SQLite.SQLiteException("MeltaFen.Data.SQLite.Select：读取DataTable出错\nsql语句为："+sql+"\n错误原因："+e.Message,e);
            }
            return resultTable;
        }

        /// <summary>
        /// 得到一个结果集行
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataRow GetDataRow(string sql)
        {
            DataTable dt = GetDataTable(sql);
            // An empty result makes Rows[0] throw IndexOutOfRangeException.
            return dt.Rows[0];
        }
      
        /// <summary>
        /// 为已有表添加列
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="columnNames">列名</param>
        /// <param name="columnDataTypes">SQLite的数据类型，默认为TEXT</param>
        public void AddColumns(string tableName,List<string> columnNames,List<string> columnDataTypes = null)
        {
            // Without types, each column defaults to TEXT. A supplied list needs at least as many
            // entries as columnNames.
            if (columnDataTypes == null)
            {
                columnDataTypes = new List<string>();
                for (int i = 0; i < columnNames.Count; i++)
                {
                    columnDataTypes.Add("TEXT");
                }
            }

            //添加列
            StringBuilder sbSQL = new StringBuilder();
            // All ALTER statements run in one transaction. If one fails, ExecuteNonQuery rolls
            // back and rethrows, so CommitTransaction is never reached and no column is added.
            BeginTransaction();
            for (int i = 0; i < columnNames.Count; i++)
            {
                sbSQL.Clear();
                sbSQL.Append(string.Format("ALTER TABLE {0} ADD ",tableName));
                sbSQL.Append(string.Format("{0} {1}",columnNames[i],columnDataTypes[i]));
                ExecuteNonQuery(sbSQL.ToString());
            }
            CommitTransaction();
        }
        /// <summary>
        /// 执行sql语句
        /// </summary>
        public void ExecuteNonQuery(string sql)
        {
            try
            {
                sqliteCommand.CommandText = sql;
                sqliteCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                if (transactionOn)
                {
                    // The flag is cleared after the rollback, so later statements run outside any
                    // transaction.
                    dbTransaction.Rollback();//如果数据库事务打开，回滚
                    transactionOn = false;
                }
                throw new ApplicationException("MeltaFen.Data.SQLite.ExecuteNonQuery：下列sql语句执行失败：" + "\n" + sql, ex);
            }
        }
        /// <summary>
        /// 开始事务
        /// 通过使用事务，可以一次执行多个数据库操作
        /// 通过设置事务是否打开ExecuteNonQuery方法将在发生异常时回滚，防止数据丢失
        /// </summary>
        public void BeginTransaction()
        {
            //事务创建
            dbTransaction = sqliteConnection.BeginTransaction();
            //事务打开
            transactionOn = true;
        }
        /// <summary>
        /// 提交事务
        /// 通过提交事务，完成事务
        /// 通过设置事务是否打开ExecuteNonQuery方法将在发生异常时回滚，防止数据丢失
        /// </summary>
        public void CommitTransaction()
        {
            //必须在操作过程中使用SQLiteTransaction的实例变量进行操作，保证事务connection和command active
            dbTransaction.Commit();
            // The flag is cleared so that a later failure does not try to roll back a finished
            // transaction. Calling Commit without BeginTransaction throws, because dbTransaction
            // is still null.
            transactionOn = false;
        }

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        public void CloseConnection()
        {
            // After this call, every method that runs a statement fails, because the connection is
            // never reopened.
            sqliteConnection.Close();
        }

        /// <summary>
        /// The attribute names this collation PinYin for use in SQL, e.g. ORDER BY name COLLATE
        /// PinYin. The constructor registers it.
        /// </summary>
        [System.Data.SQLite.SQLiteFunctionAttribute(Name = "PinYin", FuncType = FunctionType.Collation)]
        class SQLiteCollationPinYin : System.Data.SQLite.SQLiteFunction
        {
            public override int Compare(string x, string y)
            {
                // This is a case-sensitive comparison under the current thread culture, so the
                // sort order follows that culture.
                return string.Compare(x, y, false);
            }
        }
    }
}
