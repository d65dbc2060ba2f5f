-- The example site's own database: a table of 25 products and their stock by store (Models/Model.*).
CREATE DATABASE IF NOT EXISTS Example CHARACTER SET utf8mb4;
USE Example;
DROP TABLE IF EXISTS Products, Stock;
CREATE TABLE Products (
    ProductID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(100) NOT NULL,
    Price DECIMAL(10,2) NOT NULL
);
INSERT INTO Products (ProductID, Name, Price) VALUES
(1, 'Anchor', 12.50), (2, 'Bucket', 4.20), (3, 'Candle', 2.75), (4, 'Drill', 89.00), (5, 'Easel', 45.10),
(6, 'Funnel', 3.30), (7, 'Globe', 27.00), (8, 'Hammer', 15.95), (9, 'Inkpot', 6.40), (10, 'Jug', 8.80),
(11, 'Kettle', 22.00), (12, 'Lantern', 18.60), (13, 'Mallet', 11.25), (14, 'Needle', 0.90), (15, 'Oar', 35.00),
(16, 'Pail', 5.15), (17, 'Quill', 1.80), (18, 'Rope', 9.99), (19, 'Saw', 24.40), (20, 'Trowel', 7.65),
(21, 'Umbrella', 14.00), (22, 'Vase', 19.50), (23, 'Wrench', 13.70), (24, 'Xylophone', 59.00), (25, 'Yoke', 41.20);
CREATE TABLE Stock (
    ProductID INT NOT NULL,
    Store VARCHAR(20) NOT NULL,
    Quantity INT NOT NULL,
    PRIMARY KEY (ProductID, Store)
);
