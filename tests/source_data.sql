-- A sample old database for a try of the migration: mariadb -uroot -padmin < tests/source_data.sql
DROP DATABASE IF EXISTS source_data;
CREATE DATABASE source_data;
USE source_data;

CREATE TABLE tbl_inventory (id INT PRIMARY KEY, item INT, cost DECIMAL(15,2), quantity DECIMAL(15,2), unreceipt DECIMAL(15,2), sold DECIMAL(15,2), on_trx DECIMAL(15,2), returned DECIMAL(15,2), miss_broken DECIMAL(15,2), expire DECIMAL(15,2), stock DECIMAL(15,2), batch VARCHAR(50), exp_date DATE, tax_type INT, return_item DECIMAL(15,2), trx_id INT, state TINYINT(1), grocery_price DECIMAL(15,2), retail_price DECIMAL(15,2));
INSERT INTO tbl_inventory VALUES
(1, 1, 1000, 10, 0, 2, 0, 1, 3, 4, 5, 'B1', '2027-01-31', 1, 0, 1, 1, 1000, 1500),
(2, 1, 1200, 20, 0, 0, 0, 0, 0, 0, 20, 'B2', '2027-06-30', 1, 0, 2, 1, 1200, 1800),
(3, 2, 2000, 5, 0, 0, 0, 0, 0, 0, 5, 'B3', '2027-03-31', 1, 0, 2, 1, 2000, 2000),
(4, 3, 500, 7, 0, 0, 0, 0, 0, 0, 7, 'B4', '2027-04-30', 1, 0, 2, 1, 500, 700);

CREATE TABLE tbl_customer (id INT PRIMARY KEY, name VARCHAR(100), identity_no VARCHAR(50), tax_no VARCHAR(50), address VARCHAR(200), phone VARCHAR(50), bank VARCHAR(50), acc_name VARCHAR(100), acc_no VARCHAR(50), amount DECIMAL(15,2), cust_limit DECIMAL(15,2), poin DECIMAL(15,2), reward DECIMAL(15,2), state TINYINT(1), post TINYINT(1));
INSERT INTO tbl_customer VALUES (1, 'Ana', 'ID1', 'TX1', 'Main St 1', '555-01', 'Bank A', 'Ana', '001', 250, 5000, 12, 3, 1, 0);

CREATE TABLE tbl_product (id INT PRIMARY KEY, name VARCHAR(100), description VARCHAR(200), dossage VARCHAR(100), instruction VARCHAR(200), size_volume DECIMAL(15,2), size_unit INT, principle INT, category INT, barcode VARCHAR(50), stock DECIMAL(15,2), stock_value DECIMAL(15,2), date_modified DATETIME, state TINYINT(1), post TINYINT(1));
INSERT INTO tbl_product VALUES
(1, 'Tablet', 'Box of tablets', '1 a day', 'After meals', 500, 10, 1, 1, '8991', 35, 41000, '2026-01-05 10:00:00', 1, 0),
(2, 'Syrup', 'Bottle', '5 ml', 'Shake well', 60, 11, 1, 1, '8992', 5, 10000, '2026-01-05 10:00:00', 1, 0),
(3, 'Salve', 'Tube', 'Thin layer', 'External', 15, 10, 1, 2, '8993', 7, 3500, '2026-01-05 10:00:00', 0, 0);

CREATE TABLE tbl_product_units (id INT PRIMARY KEY, product INT, unit_name INT, unit_volume DECIMAL(15,2), state TINYINT(1));
INSERT INTO tbl_product_units VALUES
(1, 1, 10, 1, 1), (2, 1, 11, 12, 1), (3, 1, 12, 6, 0),
(4, 2, 11, 24, 1), (5, 2, 10, 1, 0),
(6, 3, 10, 1, 0);

CREATE TABLE tbl_purchase_detail (id INT PRIMARY KEY, trx_id INT, item INT, quantity DECIMAL(15,2), receipt DECIMAL(15,2), unit INT, volume DECIMAL(15,2), cost DECIMAL(15,2), discount DECIMAL(15,2), batch VARCHAR(50), exp_date DATE, info VARCHAR(200), state TINYINT(1), mutation DECIMAL(15,2));
INSERT INTO tbl_purchase_detail VALUES (1, 1, 1, 2, 2, 11, 12, 12000, 0, 'B1', '2027-01-31', 'first order', 1, 0);

CREATE TABLE tbl_sale (id INT PRIMARY KEY, created DATETIME, modified DATETIME, trx_date DATE, invoice VARCHAR(50), user INT, customer INT, salesman INT, payment_type INT, shipp_method INT, due_date DATE, paidoff_date DATE, discount DECIMAL(15,2), shipp_cost DECIMAL(15,2), tax_cost DECIMAL(15,2), other_cost DECIMAL(15,2), paid DECIMAL(15,2), paid_cash DECIMAL(15,2), paid_transfer DECIMAL(15,2), credited DECIMAL(15,2), total DECIMAL(15,2), tax_type INT, state TINYINT(1), shipp_state INT);
INSERT INTO tbl_sale VALUES (1, '2026-02-01 09:00:00', '2026-02-01 09:05:00', '2026-02-01', 'INV-1', 1, 1, 1, 1, 1, '2026-03-01', '2026-02-10', 100, 250, 180, 20, 3950, 3950, 0, 0, 3950, 1, 1, 2);

CREATE TABLE tbl_sale_detail (id INT PRIMARY KEY, inventory INT, invoice VARCHAR(50), item INT, quantity DECIMAL(15,2), unit INT, volume DECIMAL(15,2), price DECIMAL(15,2), discount DECIMAL(15,2), batch VARCHAR(50), delivered DECIMAL(15,2), return_item DECIMAL(15,2), tax_type INT, row_index INT, state TINYINT(1));
INSERT INTO tbl_sale_detail VALUES (1, 1, 'INV-1', 1, 2, 10, 1, 1800, 0, 'B1', 2, 0, 1, 0, 1);

CREATE TABLE tbl_employee (id INT PRIMARY KEY, name VARCHAR(100), position VARCHAR(50), state TINYINT(1));
INSERT INTO tbl_employee VALUES (1, 'Budi', 'Cashier', 1), (2, 'Citra', 'Sales', 1);
CREATE TABLE tbl_principle (id INT PRIMARY KEY, name VARCHAR(100), state TINYINT(1));
INSERT INTO tbl_principle VALUES (1, 'Pharma One', 1);
CREATE TABLE tbl_shipping_agent (id INT PRIMARY KEY, name VARCHAR(100), phone VARCHAR(50), state TINYINT(1));
INSERT INTO tbl_shipping_agent VALUES (1, 'Fast Cargo', '555-10', 1);
CREATE TABLE tbl_supplier (id INT PRIMARY KEY, name VARCHAR(100), address VARCHAR(200), phone VARCHAR(50), amount DECIMAL(15,2), state TINYINT(1));
INSERT INTO tbl_supplier VALUES (1, 'Supplier One', 'Harbour 2', '555-20', 0, 1);
CREATE TABLE tbl_user (id INT PRIMARY KEY, username VARCHAR(50), password VARCHAR(100), employee INT, state TINYINT(1));
INSERT INTO tbl_user VALUES (1, 'budi', 'secret', 1, 1);
CREATE TABLE tbl_customer_payment (id INT PRIMARY KEY, customer INT, trx_date DATE, amount DECIMAL(15,2), state TINYINT(1));
INSERT INTO tbl_customer_payment VALUES (1, 1, '2026-02-10', 3950, 1);
CREATE TABLE tbl_supplier_payment (id INT PRIMARY KEY, supplier INT, trx_date DATE, amount DECIMAL(15,2), state TINYINT(1));
INSERT INTO tbl_supplier_payment VALUES (1, 1, '2026-01-20', 24000, 1);
CREATE TABLE customer_transaction (id INT PRIMARY KEY, customer INT, trx_date DATE, debit DECIMAL(15,2), credit DECIMAL(15,2), info VARCHAR(200));
INSERT INTO customer_transaction VALUES (1, 1, '2026-02-01', 3950, 0, 'INV-1'), (2, 1, '2026-02-10', 0, 3950, 'payment');
CREATE TABLE tbl_supplier_transaction (id INT PRIMARY KEY, supplier INT, trx_date DATE, debit DECIMAL(15,2), credit DECIMAL(15,2), info VARCHAR(200));
INSERT INTO tbl_supplier_transaction VALUES (1, 1, '2026-01-15', 0, 24000, 'PO-1');
CREATE TABLE tbl_purchase (id INT PRIMARY KEY, trx_date DATE, invoice VARCHAR(50), supplier INT, total DECIMAL(15,2), state TINYINT(1));
INSERT INTO tbl_purchase VALUES (1, '2026-01-15', 'PO-1', 1, 24000, 1);
CREATE TABLE tbl_purchase_shipping (id INT PRIMARY KEY, trx_id INT, agent INT, cost DECIMAL(15,2));
INSERT INTO tbl_purchase_shipping VALUES (1, 1, 1, 150);
CREATE TABLE tbl_sale_shipping (id INT PRIMARY KEY, trx_id INT, agent INT, address VARCHAR(200), cost DECIMAL(15,2));
INSERT INTO tbl_sale_shipping VALUES (1, 1, 1, 'Main St 1', 250);
CREATE TABLE tbl_sale_paymentsource (id INT PRIMARY KEY, trx_id INT, source INT, amount DECIMAL(15,2));
INSERT INTO tbl_sale_paymentsource VALUES (1, 1, 1, 3950);
CREATE TABLE tbl_purchase_paymentsource (id INT PRIMARY KEY, trx_id INT, source INT, amount DECIMAL(15,2));
INSERT INTO tbl_purchase_paymentsource VALUES (1, 1, 1, 24000);
CREATE TABLE tbl_settings (id INT PRIMARY KEY, name VARCHAR(50), value VARCHAR(200));
INSERT INTO tbl_settings VALUES (1, 'store_name', 'Corner Pharmacy'), (2, 'tax_rate', '11');
CREATE TABLE tbl_cash (id INT PRIMARY KEY, trx_date DATE, info VARCHAR(200), debit DECIMAL(15,2), credit DECIMAL(15,2));
INSERT INTO tbl_cash VALUES (1, '2026-02-01', 'INV-1', 3950, 0);
