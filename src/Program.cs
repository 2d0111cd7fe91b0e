/*
 * Copies the tables of a local MySQL database named source_data into a newly created database
 * named migrated_data. Main first connects without a default database to create migrated_data,
 * then opens a second connection bound to it, runs the SQL in Tables.txt and calls the Migrate
 * methods in a fixed order on that one Connector. The Execute, ReadInteger and GetTable helpers
 * bind extra arguments to @p0, @p1 and so on by position. Most steps are a single INSERT ...
 * SELECT across both databases, while product units and prices are built row by row.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Data_Migrator
{
    class Program
    {
        /// <summary>
        /// Uses two separate connections in sequence: the first cannot name migrated_data as its
        /// database because that database may not exist until the first block has run.
        /// </summary>
        static async Task Main(string[] args)
        {
            // Fixes the thread culture so numbers format with '.' as the decimal separator and ','
            // for groups, whatever the machine's regional settings are.
            CultureInfo culture = new CultureInfo("en-US");
            culture.NumberFormat.NumberDecimalSeparator = ".";
            culture.NumberFormat.NumberGroupSeparator = ",";
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            Console.WriteLine("Wellcome to data migrator for G-POS 3.3");
            Console.WriteLine();
            string key;
            // Repeats the prompt until the typed text equals the key shown in it; a null from
            // closed input never matches, so the prompt keeps repeating.
            do
            {
                Console.WriteLine("Rename source database to 'source_data' and enter key '111' to continue... ");
                Console.Write("Enter Key: ");
                key = Console.ReadLine();
            } while (key != "111");
            Console.Write("Connecting...");
            // No database is named here, so the CREATE DATABASE below can run even when
            // migrated_data is absent.
            using (Connector connector = new Connector("server=localhost; uid=root; pwd=admin;"))
            {
                await Task.Delay(1000);

                // Connect returns false instead of throwing, so a refused connection prints Fail,
                // waits for a key and leaves Main before the second block runs.
                if (connector.Connect())
                {
                    Console.WriteLine("OK.");
                    try
                    {
                        Console.Write("Creating database... ");
                        // IF NOT EXISTS lets this step succeed when migrated_data is still there
                        // from an earlier run.
                        Execute("CREATE DATABASE IF NOT EXISTS migrated_data;", connector);
                        Console.WriteLine("OK.");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Fail.");
                        Console.WriteLine("Error: " + ex.Message);
                        // Waits for a key so the error stays on screen, then returns without
                        // attempting any migration.
                        Console.ReadKey();
                        return;
                    }
                    finally
                    {
                        // Runs on both the success and the error path; the using block then
                        // disposes the connection as well.
                        connector.Disconnect();
                    }
                }
                else
                {
                    Console.WriteLine("Fail.");
                    Console.ReadKey();
                    return;
                }
            }
            
            // This connection has migrated_data as its default database, so unqualified table
            // names in Tables.txt resolve there, while the copy statements below name both
            // databases explicitly.
            using (Connector connector = new Connector("server=localhost; uid=root; pwd=admin; database=migrated_data;"))
            {
                Console.Write("Connecting to new database... ");
                if (connector.Connect())
                {
                    Console.WriteLine("OK.");
                    try
                    {
                        Console.Write("Get database file... ");
                        // A missing Tables.txt in the working directory or a failing statement in
                        // it throws into the catch below, which ends the run before any data is
                        // copied.
                        string tables = File.ReadAllText(Path.Combine(Directory.GetCurrentDirectory(), "Tables.txt"));
                        // MySqlScript splits the text into separate statements and runs them one
                        // after another on the open connection.
                        MySqlScript script = new MySqlScript(connector.Connection, tables);
                        script.Execute();
                        Console.WriteLine("OK.");
                        Console.Write("Migrating inventory... ");
                        // Each step is awaited in turn and prints OK or Fail; a false result does
                        // not stop later steps, but any exception jumps to the catch and skips
                        // every remaining step.
                        if (await MigrateInventory(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating customer... ");
                        if (await MigrateCustomer(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating employee... ");
                        if (await MigrateEmployee(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating principle... ");
                        if (await MigratePrinciple(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating product... ");
                        if (await MigrateProduct(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating product unit... ");
                        if (await MigrateProductUnits(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating shipping agent... ");
                        if (await MigrateShippingAgents(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating supplier... ");
                        if (await MigrateSupplier(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating user... ");
                        if (await MigrateUser(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating customer payment... ");
                        if (await MigrateCustomerPayment(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating supplier payment... ");
                        if (await MigrateSupplierPayment(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating customer transaction... ");
                        if (await MigrateCustomerTransaction(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating supplier transaction... ");
                        if (await MigrateSupplierTransaction(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating purchase... ");
                        if (await MigratePurchase(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating purchase detail... ");
                        if (await MigratePurchaseDetail(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating purchase shipping... ");
                        if (await MigratePurchaseShipping(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating sale... ");
                        if (await MigrateSale(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating sale detail... ");
                        if (await MigrateSaleDetail(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating sale shipping... ");
                        if (await MigrateSaleShipping(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating sale payment source... ");
                        if (await MigrateSalePaymentSource(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating purchase payment source... ");
                        if (await MigratePurchasePaymentSource(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating setting... ");
                        if (await MigrateSettings(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating financial transaction... ");
                        if (await MigrateCash(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                        Console.Write("Migrating price... ");
                        if (await MigratePrices(connector) == true)
                            Console.WriteLine("OK.");
                        else
                            Console.WriteLine("Fail.");
                    }
                    catch (Exception ex)
                    {
                        // The step that threw has already printed its "Migrating ..." label, so
                        // Fail completes that console line before the error message.
                        Console.WriteLine("Fail.");
                        Console.WriteLine("Error: " + ex.Message);
                        Console.ReadKey();
                        return;
                    }
                    finally
                    {
                        // Closes the connection after all steps or after the first exception.
                        connector.Disconnect();
                    }
                }
                else
                {
                    Console.WriteLine("Fail.");
                    Console.ReadKey();
                    return;
                }
            }
            Console.Write("Press any key to close...");
            Console.ReadKey();
        }
        private static bool Execute(string SQLString, Connector connector, params object[] parameters)
        {
            bool result = false;
            using (MySqlCommand cmd = new MySqlCommand(SQLString, connector.Connection))
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, parameters[i]);
                }
                int rows = cmd.ExecuteNonQuery();
                if (rows != -1)
                {
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the first column of the last row read, or 0 when the query returns no rows or
        /// only NULL there. With rows 4 and 9 the result is 9.
        /// </summary>
        protected static int ReadInteger(string SQLString, Connector connector, params object[] parameters)
        {
            int result = 0;
            using (MySqlCommand cmd = new MySqlCommand(SQLString, connector.Connection))
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, parameters[i]);
                }
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // HasRows is already true once Read has returned true, so the NULL test
                        // decides whether a row changes the result.
                        if (reader.HasRows && !reader.IsDBNull(0))
                        {
                            // This is an unboxing cast, so the column must come back as a 32-bit
                            // int.
                            result = (int)reader[0];
                        }
                    }
                    reader.Close();
                }
            }
            return result;
        }
        /// <summary>
        /// Works like ReadInteger without parameters; the first column must come back as a decimal,
        /// and the result is 0 for no rows or NULL.
        /// </summary>
        protected static decimal ReadDecimal(string SQLString, Connector connector)
        {
            decimal result = 0;
            using (MySqlCommand cmd = new MySqlCommand(SQLString, connector.Connection))
            {
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (reader.HasRows && !reader.IsDBNull(0))
                        {
                            result = (decimal)reader[0];
                        }
                    }
                    reader.Close();
                }
            }
            return result;
        }
        /// <summary>
        /// Loads every row of the query into a DataTable, binding parameters by position as Execute
        /// does.
        /// </summary>
        private static DataTable GetTable(string SQLString, Connector connector, params object[] parameters)
        {
            using(DataTable dt = new DataTable())
            {
                using(MySqlCommand cmd = new MySqlCommand(SQLString, connector.Connection))
                {
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        cmd.Parameters.AddWithValue("@p" + i, parameters[i]);
                    }
                    using (MySqlDataAdapter sda = new MySqlDataAdapter(cmd))
                    {
                        // Because the connection is already open, Fill uses it and leaves it open
                        // for the next step.
                        sda.Fill(dt);
                    }
                }
                return dt;
            }
        }
        /// <summary>
        /// The SELECT list is positional because the INSERT names no columns, so its order must
        /// match the target table's column order exactly. Literal 0 fills the ninth and eleventh
        /// target columns.
        /// </summary>
        private static async Task<bool> MigrateInventory(Connector connector)
        {
            // Execute runs synchronously on the calling thread; Task.FromResult only wraps its
            // bool, so awaiting this returns at once. The other single-statement steps work the
            // same way.
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_inventory " +
                $"SELECT id, item, cost, quantity, unreceipt, sold, on_trx, returned, 0, miss_broken, 0, expire, stock, batch, exp_date, tax_type, return_item, trx_id, state " +
                $"FROM source_data.tbl_inventory;",
                connector));
        }
        /// <summary>
        /// Positional copy as in MigrateInventory; literal 1 fills the eleventh target column,
        /// after amount.
        /// </summary>
        private static async Task<bool> MigrateCustomer(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_customer " +
                $"SELECT id, name, identity_no, tax_no, address, phone, bank, acc_name, acc_no, amount, 1, cust_limit, poin, reward, state, post " +
                $"FROM source_data.tbl_customer;",
                connector));
        }
        /// <summary>
        /// SELECT * relies on source and target tables having the same column count and order; the
        /// same holds for every step below that copies with SELECT *.
        /// </summary>
        private static async Task<bool> MigrateEmployee(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_employee " +
                $"SELECT * " +
                $"FROM source_data.tbl_employee;",
                connector));
        }
        private static async Task<bool> MigratePrinciple(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_principle " +
                $"SELECT * " +
                $"FROM source_data.tbl_principle;",
                connector));
        }
        /// <summary>
        /// Copies an explicit, positional list of columns, so the target table must take them in
        /// this order.
        /// </summary>
        private static async Task<bool> MigrateProduct(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_product " +
                $"SELECT id, name, description, dossage, instruction, size_volume, size_unit, principle, category, barcode, stock, stock_value, date_modified, state, post " +
                $"FROM source_data.tbl_product;",
                connector));
        }
        /// <summary>
        /// Copies only rows with state=1 and fills followed_unitname from the same product's active
        /// unit whose volume is 1. Example: product 7 with units (id 10, unit_name 3, volume 1) and
        /// (id 11, unit_name 5, volume 12) inserts both rows with followed_unitname 3 and
        /// followed_volume 1.
        /// </summary>
        private static async Task<bool> MigrateProductUnits(Connector connector)
        {
            using(DataTable dt = GetTable("SELECT * FROM source_data.tbl_product_units WHERE state=1; ", connector))
            {
                foreach(DataRow row in dt.Rows)
                {
                    // Issues one lookup per copied row; with no matching base unit ReadInteger
                    // returns 0, and with several it returns the unit_name of the last row read.
                    int followed_unitname = ReadInteger(
                        "SELECT unit_name FROM source_data.tbl_product_units WHERE product=@p0 && unit_volume=1 && state=1;",
                        connector,
                        row.Field<int>("product"));
                    // Field<int> and the other non-nullable Field calls throw on a NULL column
                    // value, and that exception reaches Main's catch.
                    Execute(
                        "INSERT INTO migrated_data.tbl_product_units (`id`, `product`, `unit_name`, `unit_volume`, `followed_unitname`, `followed_volume`, `state`) " +
                        "VALUE (@p0, @p1, @p2, @p3, @p4, 1, @p5);",
                    connector,
                        row.Field<int>("id"), 
                        row.Field<int>("product"), 
                        row.Field<int>("unit_name"),
                        row.Field<decimal>("unit_volume"),
                        followed_unitname,
                        row.Field<bool>("state"));
                }
            }
            // The INSERT results are not checked, so this step reports true unless an exception is
            // thrown.
            return await Task.FromResult(true);
        }
        private static async Task<bool> MigrateShippingAgents(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_shipping_agent " +
                $"SELECT * " +
                $"FROM source_data.tbl_shipping_agent;",
                connector));
        }
        private static async Task<bool> MigrateSupplier(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_supplier " +
                $"SELECT * " +
                $"FROM source_data.tbl_supplier;",
                connector));
        }
        private static async Task<bool> MigrateUser(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_user " +
                $"SELECT * " +
                $"FROM source_data.tbl_user;",
                connector));
        }
        private static async Task<bool> MigrateCustomerPayment(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_customer_payment " +
                $"SELECT * " +
                $"FROM source_data.tbl_customer_payment;",
                connector));
        }
        private static async Task<bool> MigrateSupplierPayment(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_supplier_payment " +
                $"SELECT * " +
                $"FROM source_data.tbl_supplier_payment;",
                connector));
        }
        private static async Task<bool> MigrateCustomerTransaction(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.customer_transaction " +
                $"SELECT * " +
                $"FROM source_data.customer_transaction;",
                connector));
        }
        private static async Task<bool> MigrateSupplierTransaction(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_supplier_transaction " +
                $"SELECT * " +
                $"FROM source_data.tbl_supplier_transaction;",
                connector));
        }
        private static async Task<bool> MigratePurchase(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_purchase " +
                $"SELECT * " +
                $"FROM source_data.tbl_purchase;",
                connector));
        }
        /// <summary>
        /// Positional column list; the INSERT names no columns, so it must match the target table's
        /// order.
        /// </summary>
        private static async Task<bool> MigratePurchaseDetail(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_purchase_detail " +
                $"SELECT id, trx_id, item, quantity, receipt, unit, volume, cost, discount, batch, exp_date, info, state, mutation " +
                $"FROM source_data.tbl_purchase_detail;",
                connector));
        }
        private static async Task<bool> MigratePurchaseShipping(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_purchase_shipping " +
                $"SELECT * " +
                $"FROM source_data.tbl_purchase_shipping;",
                connector));
        }
        /// <summary>
        /// Positional copy; literal 0 fills the fourteenth target column, right after discount.
        /// </summary>
        private static async Task<bool> MigrateSale(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_sale " +
                $"SELECT id, created, modified, trx_date, invoice, user, customer, salesman, payment_type, shipp_method, due_date, paidoff_date, discount, 0, shipp_cost, tax_cost, other_cost, paid, paid_cash, paid_transfer, credited, total, tax_type, state, shipp_state " +
                $"FROM source_data.tbl_sale;",
                connector));
        }
        /// <summary>
        /// Positional column list taken from the source sale detail rows, in the order the target
        /// table expects.
        /// </summary>
        private static async Task<bool> MigrateSaleDetail(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_sale_detail " +
                $"SELECT id, inventory, invoice, item, quantity, unit, volume, price, discount, batch, delivered, return_item, tax_type, row_index, state " +
                $"FROM source_data.tbl_sale_detail;",
                connector));
        }
        private static async Task<bool> MigrateSaleShipping(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_sale_shipping " +
                $"SELECT * " +
                $"FROM source_data.tbl_sale_shipping;",
                connector));
        }
        private static async Task<bool> MigrateSalePaymentSource(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_sale_paymentsource " +
                $"SELECT * " +
                $"FROM source_data.tbl_sale_paymentsource;",
                connector));
        }
        private static async Task<bool> MigratePurchasePaymentSource(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_purchase_paymentsource " +
                $"SELECT * " +
                $"FROM source_data.tbl_purchase_paymentsource;",
                connector));
        }
        private static async Task<bool> MigrateSettings(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_settings " +
                $"SELECT * " +
                $"FROM source_data.tbl_settings;",
                connector));
        }
        private static async Task<bool> MigrateCash(Connector connector)
        {
            return await Task.FromResult(Execute(
                $"INSERT INTO migrated_data.tbl_cash " +
                $"SELECT * " +
                $"FROM source_data.tbl_cash;",
                connector));
        }
        /// <summary>
        /// Reads units from source_data, not from the migrated table, so it does not depend on
        /// MigrateProductUnits.
        /// </summary>
        private static async Task<bool> MigratePrices(Connector connector)
        {
            // The subquery picks the highest id per item, so each item contributes only its latest
            // inventory row, and results come in ascending item order.
            using(DataTable inventories = GetTable("SELECT * FROM source_data.tbl_inventory AS r JOIN(SELECT MAX(t.`id`) AS `id` FROM source_data.tbl_inventory AS t GROUP BY `item`) AS x USING(`id`) ORDER BY r.`item` ASC;", connector))
            {
                foreach(DataRow inventory in inventories.Rows)
                {
                    int item = inventory.Field<int>("item");
                    // Both prices are read from that latest inventory row and taken as
                    // per-base-unit values that are scaled by each unit's volume below.
                    decimal cost = inventory.Field<decimal>("grocery_price");
                    decimal price = inventory.Field<decimal>("retail_price");
                    // Uses only active units of the item; an item with none gets no price rows.
                    using(DataTable product_units = GetTable("SELECT * FROM source_data.tbl_product_units WHERE product=@p0 && state=1;", connector, item))
                    {
                        foreach (DataRow product_unit in product_units.Rows)
                        {
                            int unit = product_unit.Field<int>("unit_name");
                            decimal volume = product_unit.Field<decimal>("unit_volume");
                            // Equal prices give one row; otherwise the cost row is inserted first,
                            // then the price row. Example: cost 2.50, price 3.00 and volume 12
                            // insert 30.00 then 36.00, while equal prices of 3.00 insert just
                            // 36.00. min_order is always 1.
                            if (cost == price)
                            {
                                Execute(
                                    "INSERT INTO migrated_data.tbl_prices (item, value, unit, min_order) " +
                                    "VALUE (@p0, @p1, @p2, 1);",
                                    connector,
                                    item,
                                    price * volume,
                                    unit);
                            }
                            else
                            {
                                Execute(
                                    "INSERT INTO migrated_data.tbl_prices (item, value, unit, min_order) " +
                                    "VALUE (@p0, @p1, @p2, 1);",
                                    connector,
                                    item,
                                    cost * volume,
                                    unit);
                                Execute(
                                    "INSERT INTO migrated_data.tbl_prices (item, value, unit, min_order) " +
                                    "VALUE (@p0, @p1, @p2, 1);",
                                    connector,
                                    item,
                                    price * volume,
                                    unit);
                            }
                        }
                    }
                }
            }
            // Like MigrateProductUnits, insert results are ignored, so only an exception makes
            // this step fail.
            return await Task.FromResult(true);
        }
    }
}
