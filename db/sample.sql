-- Sample database for Sample.config and the tests: tables with primary keys and column
-- comments, and one view.
DROP DATABASE IF EXISTS razorgen_sample;
CREATE DATABASE razorgen_sample CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'razorgen'@'localhost' IDENTIFIED BY 'razorgen';
GRANT ALL ON razorgen_sample.* TO 'razorgen'@'localhost';
USE razorgen_sample;

CREATE TABLE customer (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY COMMENT 'Customer id',
    name VARCHAR(100) NOT NULL COMMENT 'Full name',
    email VARCHAR(200) NULL COMMENT 'Mail address'
);

CREATE TABLE order_item (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY COMMENT 'Order item id',
    customer_id INT NOT NULL COMMENT 'Customer who ordered',
    product VARCHAR(100) NOT NULL COMMENT 'Product name',
    amount DECIMAL(10,2) NOT NULL COMMENT 'Price paid'
);

CREATE VIEW customer_total AS
    SELECT c.name, SUM(o.amount) AS total
    FROM customer c JOIN order_item o ON o.customer_id = c.id
    GROUP BY c.name;

INSERT INTO customer (name, email) VALUES ('Ann Lee', 'ann@example.com'), ('Bo Chen', NULL);
INSERT INTO order_item (customer_id, product, amount) VALUES (1, 'Pen', 2.50), (1, 'Ink', 7.00), (2, 'Pad', 3.20);
