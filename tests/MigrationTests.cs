/*
 * End-to-end tests for a migration program. A shared fixture drops the target database, loads the
 * source script and runs the built program once under a pseudo-terminal; the tests then check its
 * console output and compare rows between the two databases. Every database call goes through the
 * static Server helpers, each of which opens a fresh root connection. The error-path tests run the
 * program in an empty folder and call Connector directly.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

// The database names are fixed, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Data_Migrator.Tests
{
    static class Server
    {
        /// <summary>
        /// Names no database, so every query must qualify its tables with a schema, such as
        /// source_data or migrated_data.
        /// </summary>
        public const string Root = "server=localhost; uid=root; pwd=admin;";

        public static DataTable Query(string SQLString)
        {
            using (MySqlConnection connection = new MySqlConnection(Root))
            using (MySqlDataAdapter sda = new MySqlDataAdapter(SQLString, connection))
            {
                DataTable dt = new DataTable();
                // Fill opens and closes the connection itself, so Query needs no Open call, unlike
                // Execute.
                sda.Fill(dt);
                return dt;
            }
        }

        public static void Execute(string SQLString)
        {
            using (MySqlConnection connection = new MySqlConnection(Root))
            {
                connection.Open();
                // MySqlScript splits the text on statement delimiters, so one string can carry
                // several statements, such as the fixture's DROP followed by the whole source
                // script.
                new MySqlScript(connection, SQLString).Execute();
            }
        }

        /// <summary>
        /// Runs the built program in the given working folder under a pseudo-terminal, as a user
        /// at a console: a wrong key, then 111, then a key to close. Returns what it printed.
        /// </summary>
        public static string RunProgram(string folder)
        {
            string program = Path.Combine(AppContext.BaseDirectory, "Data_Migrator");
            // script -q runs quietly, -e passes on the child's exit code and -c gives the command;
            // writing the typescript to /dev/null keeps no log. The single quotes keep a path with
            // spaces as one shell word.
            ProcessStartInfo start = new ProcessStartInfo("script", $"-qec \"'{program}'\" /dev/null")
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using (Process process = Process.Start(start))
            {
                // Reading starts before any input is written, so the output pipe is drained while
                // the program runs and a full buffer cannot stall it.
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                // "abc" is the wrong key, which brings a second "Enter Key:" prompt. "x" has no
                // newline and answers the close prompt.
                process.StandardInput.Write("abc\n111\nx");
                process.StandardInput.Flush();
                // The wait is capped at two minutes. On timeout the whole process tree is killed,
                // so the read ends and Result returns whatever was printed.
                if (!process.WaitForExit(120000))
                {
                    process.Kill(true);
                }
                return output.Result;
            }
        }
    }

    public class MigrationRun
    {
        public readonly string Output;

        public MigrationRun()
        {
            // xUnit builds this fixture once per test class, so every MigrationTests test checks
            // the same single run. Dropping migrated_data first means no tables from an earlier
            // run remain.
            Server.Execute("DROP DATABASE IF EXISTS migrated_data;" +
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "source_data.sql")));
            Output = Server.RunProgram(AppContext.BaseDirectory);
        }
    }

    public class MigrationTests : IClassFixture<MigrationRun>
    {
        private readonly string output;

        public MigrationTests(MigrationRun run)
        {
            output = run.Output;
        }

        private static string Rows(string SQLString)
        {
            // A row (1, 10, 1.00) becomes "1,10,1.00", and rows are joined as "1,10 | 2,11".
            return string.Join(" | ", Server.Query(SQLString).Rows.Cast<DataRow>()
                .Select(row => string.Join(",", row.ItemArray)));
        }

        [Fact]
        public void UserRunsTheWholeMigration()
        {
            // Splitting counts occurrences: text holding the marker twice splits into 3 parts, and
            // 3 - 1 = 2.
            Assert.Equal(2, output.Split("Enter Key:").Length - 1);
            Assert.DoesNotContain("Fail.", output);
            // Connecting, creating, connecting again, the tables script and 24 migration steps.
            Assert.Equal(28, output.Split("OK.").Length - 1);
            Assert.Contains("Migrating price... OK.", output);
            Assert.Contains("Press any key to close...", output);

            // tbl_product_units is left out because the migration rebuilds it; its rows are
            // checked by their own test.
            DataTable copied = Server.Query(
                "SELECT table_name FROM information_schema.tables " +
                "WHERE table_schema='source_data' AND table_name<>'tbl_product_units';");
            Assert.Equal(22, copied.Rows.Count);
            foreach (DataRow table in copied.Rows)
            {
                string name = (string)table[0];
                Assert.Equal(
                    Rows($"SELECT id FROM source_data.{name} ORDER BY id;"),
                    Rows($"SELECT id FROM migrated_data.{name} ORDER BY id;"));
            }
        }

        [Fact]
        public void ProductUnitsFollowTheirProductsActiveBaseUnit()
        {
            // Unit 3 is inactive and left out; product 2's only base unit is inactive, so 0.
            Assert.Equal(
                "1,1,10,1.00,10,1.00,True | 2,1,11,12.00,10,1.00,True | 4,2,11,24.00,0,1.00,True",
                Rows("SELECT * FROM migrated_data.tbl_product_units ORDER BY id;"));
        }

        [Fact]
        public void PricesComeFromTheLatestInventoryRowTimesTheUnitVolume()
        {
            // Item 1: its later row, cost 1200 and price 1800, for units of volume 1 and 12.
            // Item 2: cost equals price, one row. Item 3 has no active unit, no price.
            Assert.Equal(
                "1,10,1200.00 | 1,10,1800.00 | 1,11,14400.00 | 1,11,21600.00 | 2,11,48000.00",
                Rows("SELECT item, unit, value FROM migrated_data.tbl_prices ORDER BY item, unit, value;"));
        }

        [Fact]
        public void ColumnListCopiesPutTheDefaultsInTheNewColumns()
        {
            Assert.Equal("1.00,0.00,3.00,0.00,4.00",
                Rows("SELECT returned, mutation, miss_broken, adjustment, expire FROM migrated_data.tbl_inventory WHERE id=1;"));
            Assert.Equal("250.00,1,5000.00",
                Rows("SELECT amount, price_level, cust_limit FROM migrated_data.tbl_customer;"));
            Assert.Equal("100.00,0.00,250.00",
                Rows("SELECT discount, reward_discount, shipp_cost FROM migrated_data.tbl_sale;"));
        }
    }

    public class ErrorPathTests
    {
        [Fact]
        public void WithoutTablesTxtItFailsAndCopiesNothing()
        {
            // Dropping first lets the final empty check pass only if this run created no tables.
            Server.Execute("DROP DATABASE IF EXISTS migrated_data;");
            string folder = Directory.CreateTempSubdirectory().FullName;
            string output = Server.RunProgram(folder);
            Directory.Delete(folder);

            Assert.Contains("Get database file... Fail.", output);
            Assert.Contains("Error: Could not find file", output);
            Assert.DoesNotContain("Migrating", output);
            // No rows means migrated_data either does not exist or holds no tables.
            Assert.Empty(Server.Query(
                "SELECT table_name FROM information_schema.tables WHERE table_schema='migrated_data';").Rows);
        }

        [Fact]
        public async Task ConnectorReturnsFalseForAWrongPassword()
        {
            using (Connector connector = new Connector("server=localhost; uid=root; pwd=wrong;"))
            {
                // Both the sync and async paths must report a refused login as false, not throw.
                Assert.False(connector.Connect());
                Assert.False(await connector.ConnectAsync());
            }
        }
    }
}
