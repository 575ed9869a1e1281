/*
 * Exercises the SQLite wrapper and the SimpleDatabase key-value store, each test in a fresh
 * temporary folder that Dispose deletes. Most tests start from People(), which makes a table keyed
 * by id, with text columns name and city, and inserts two rows. Values go in and come out as
 * strings. Select returns one value and throws ApplicationException when no row matches. The tests
 * also fix which failures come out as ApplicationException and which as the provider's
 * SQLiteException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MeltaFen.Data.SQLite;
using Xunit;

namespace MeltaFen.Tests
{
    public class SQLiteTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("meltafen").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        private string DbFile => Path.Combine(dir, "test.db");

        /// <summary>
        /// Autoincrement is off, so each row supplies its own id, here "1" and "2", both in Rome.
        /// </summary>
        private SQLite People()
        {
            var db = new SQLite(DbFile);
            db.CreateTableIfNotExists("people", "id", false, "name", "city");
            db.Insert("people", new List<string> { "id", "name", "city" }, new List<string> { "1", "Ann", "Rome" });
            db.Insert("people", new List<string> { "id", "name", "city" }, new List<string> { "2", "Bob", "Rome" });
            return db;
        }

        /// <summary>
        /// A plain SQLite file starts with the ASCII text "SQLite format 3", so the first 15 bytes
        /// tell a plain file from an encrypted one.
        /// </summary>
        private static string Header(string file) => Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 15);

        [Fact]
        public void Constructor_CreatesPlainFile_AndPasswordEncryptsIt()
        {
            new SQLite(DbFile).CreateTableIfNotExists("t", "id", true, "v");
            Assert.Equal("SQLite format 3", Header(DbFile));

            string secret = Path.Combine(dir, "secret.db");
            var db = new SQLite(secret, "pw");
            db.CreateTableIfNotExists("t", "id", true, "v");
            db.Insert("t", new List<string> { "v" }, new List<string> { "hidden" });
            db.CloseConnection();
            Assert.NotEqual("SQLite format 3", Header(secret));
            // Reopening with the same password reads the row back, and id 1 is the first
            // automatically assigned key.
            Assert.Equal("hidden", new SQLite(secret, "pw").Select("t", "v", "id=1"));
            // A wrong password, or none at all, makes opening the file and running a statement end
            // in ApplicationException.
            Assert.Throws<ApplicationException>(() => new SQLite(secret, "wrong").ExecuteNonQuery("DELETE FROM t"));
            Assert.Throws<ApplicationException>(() => new SQLite(secret).ExecuteNonQuery("DELETE FROM t"));
        }

        [Fact]
        public void CreateTableIfNotExists_MakesKeyAndTextColumns_AndKeepsExistingTable()
        {
            var db = new SQLite(DbFile);
            // With autoincrement on, the inserts give only name, ids 1 and 2 are assigned in
            // order, and so 'b' has id 2.
            db.CreateTableIfNotExists("auto", "id", true, "name");
            db.Insert("auto", new List<string> { "name" }, new List<string> { "a" });
            db.Insert("auto", new List<string> { "name" }, new List<string> { "b" });
            Assert.Equal("2", db.Select("auto", "id", "name='b'"));

            // Calling again on a table that already exists changes nothing: it keeps its two
            // columns, id and name, and does not gain key or other.
            db.CreateTableIfNotExists("auto", "key", false, "other");
            Assert.Equal(2, db.GetDataTable("SELECT * FROM auto").Columns.Count);

            // A null column list and an empty one are both refused with ArgumentException, and
            // neither call creates the table.
            Assert.Throws<ArgumentException>(() => db.CreateTableIfNotExists("x", "id", false, null));
            Assert.Throws<ArgumentException>(() => db.CreateTableIfNotExists("x", "id", false));
            Assert.False(db.TableExists("x"));
        }

        [Fact]
        public void Insert_EscapesQuotes_AndReplacesRowWithSameKey()
        {
            var db = People();
            // An insert with an existing key replaces the whole row. The new row for id 1 gives no
            // city, so city reads back as "" and not Rome, and the row count stays 2. The
            // apostrophe in O'Neil survives the round trip.
            db.Insert("people", new List<string> { "id", "name" }, new List<string> { "1", "O'Neil" });
            Assert.Equal("O'Neil", db.Select("people", "name", "id='1'"));
            Assert.Equal("", db.Select("people", "city", "id='1'"));
            Assert.Equal(2, db.GetDataTable("SELECT * FROM people").Rows.Count);
        }

        [Fact]
        public void Update_ChangesMatchingRows_OrEveryRowWithoutCondition()
        {
            var db = People();
            db.Update("people", new List<string> { "name", "city" }, new List<string> { "Al", "Oslo" }, "id='1'");
            Assert.Equal("Al", db.Select("people", "name", "id='1'"));
            Assert.Equal("Bob", db.Select("people", "name", "id='2'"));
            Assert.Equal("Oslo", db.Select("people", "city", "id='1'"));

            // With no condition, the update reaches every row, so both rows end up in Nice.
            db.Update("people", new List<string> { "city" }, new List<string> { "Nice" });
            Assert.Equal(2, db.GetDataTable("SELECT * FROM people WHERE city='Nice'").Rows.Count);
        }

        [Fact]
        public void Delete_RemovesMatchingRows()
        {
            var db = People();
            db.Delete("people", "id='1'");
            // The condition "1=1" matches every row, and only id 2 is left, so Select's first
            // value is "2".
            Assert.Equal("2", db.Select("people", "id", "1=1"));
            Assert.Single(db.GetDataTable("SELECT * FROM people").Rows);
        }

        [Fact]
        public void Select_ReturnsFirstValue_AndThrowsWhenNoRow()
        {
            var db = People();
            Assert.Equal("Bob", db.Select("people", "name", "id='2'"));
            Assert.Throws<ApplicationException>(() => db.Select("people", "name", "id='9'"));
        }

        [Fact]
        public void TableExists_TellsWhetherTableIsThere()
        {
            var db = People();
            Assert.True(db.TableExists("people"));
            Assert.False(db.TableExists("nobody"));
        }

        [Fact]
        public void GetDataTable_AndGetDataRow_ReturnResult_AndBadSqlNamesTheSql()
        {
            var db = People();
            var table = db.GetDataTable("SELECT name FROM people ORDER BY id");
            Assert.Equal(new[] { "Ann", "Bob" }, table.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["name"]));
            Assert.Equal("Bob", db.GetDataRow("SELECT name FROM people WHERE id='2'")["name"]);

            // A bad statement comes out as the provider's SQLiteException, and its message
            // includes the SQL text.
            var e = Assert.Throws<System.Data.SQLite.SQLiteException>(() => db.GetDataTable("SELECT nothing FROM people"));
            Assert.Contains("SELECT nothing FROM people", e.Message);
        }

        [Fact]
        public void AddColumns_AddsAllOrNone()
        {
            var db = People();
            db.AddColumns("people", new List<string> { "age", "score" }, new List<string> { "INTEGER", "REAL" });
            db.AddColumns("people", new List<string> { "note" });
            Assert.Equal("TEXT", db.GetDataRow("SELECT type FROM pragma_table_info('people') WHERE name='note'")["type"]);

            // "age" already exists, so the call fails. The count stays 6 (id, name, city, age,
            // score, note), which shows that "extra" was not added either.
            Assert.Throws<ApplicationException>(() => db.AddColumns("people", new List<string> { "extra", "age" }));
            Assert.Equal(6, db.GetDataTable("SELECT * FROM people").Columns.Count);
        }

        [Fact]
        public void Transaction_CommitsTogether_AndFailureRollsBackEarlierStatements()
        {
            var db = People();
            // Statements between Begin and Commit are saved together, and a second connection then
            // sees the renamed row.
            db.BeginTransaction();
            db.ExecuteNonQuery("DELETE FROM people WHERE id='1'");
            db.ExecuteNonQuery("UPDATE people SET name='Bo' WHERE id='2'");
            db.CommitTransaction();
            Assert.Equal("Bo", new SQLite(DbFile).Select("people", "name", "id='2'"));

            db.BeginTransaction();
            db.ExecuteNonQuery("DELETE FROM people");
            // The failing statement throws ApplicationException naming its SQL. The earlier DELETE
            // in the same transaction is undone, so the one row left by the first part is back.
            var e = Assert.Throws<ApplicationException>(() => db.ExecuteNonQuery("DELETE FROM missing"));
            Assert.Contains("DELETE FROM missing", e.Message);
            Assert.Single(db.GetDataTable("SELECT * FROM people").Rows);
        }

        [Fact]
        public void CloseConnection_MakesLaterStatementsFail()
        {
            var db = People();
            db.CloseConnection();
            // After closing, ExecuteNonQuery throws ApplicationException, while for Select the
            // test only requires that some exception is thrown.
            Assert.Throws<ApplicationException>(() => db.ExecuteNonQuery("DELETE FROM people"));
            Assert.ThrowsAny<Exception>(() => db.Select("people", "name", "id='1'"));
        }

        [Fact]
        public void PinYinCollation_SortsByCurrentCulture()
        {
            var saved = CultureInfo.CurrentCulture;
            // PinYin compares by the current culture. Under zh-CN, 阿 (a) comes before 李 (li),
            // which comes before 张 (zhang). The finally block restores the culture so other tests
            // are not affected.
            CultureInfo.CurrentCulture = new CultureInfo("zh-CN");
            try
            {
                var db = new SQLite(DbFile);
                db.CreateTableIfNotExists("names", "id", true, "name");
                foreach (string name in new[] { "张三", "阿", "李四" })
                    db.Insert("names", new List<string> { "name" }, new List<string> { name });
                var rows = db.GetDataTable("SELECT name FROM names ORDER BY name COLLATE PinYin").Rows;
                Assert.Equal(new[] { "阿", "李四", "张三" }, rows.Cast<System.Data.DataRow>().Select(r => (string)r["name"]));
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }

        [Fact]
        public void SimpleDatabase_KeepsLastValueAcrossReopening()
        {
            // The second SetValue for "count" wins, and a new store on the same file and password
            // reads 42 back. A missing key throws ApplicationException. Reading the non-numeric
            // "it's" through GetIntValue throws FormatException.
            var store = new SimpleDatabase(DbFile, "pw");
            store.SetValue("count", "1");
            store.SetValue("count", "42");
            store.SetValue("name", "it's");

            var again = new SimpleDatabase(DbFile, "pw");
            Assert.Equal(42, again.GetIntValue("count"));
            Assert.Equal("it's", again.GetStringValue("name"));
            Assert.Throws<ApplicationException>(() => again.GetStringValue("missing"));
            Assert.Throws<FormatException>(() => again.GetIntValue("name"));
        }
    }
}
