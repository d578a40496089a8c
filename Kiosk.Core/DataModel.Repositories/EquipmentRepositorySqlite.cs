/*
 * Keeps the kiosk's local data in one SQLite file: settings, language strings, synchronised
 * catalogue content (products, promotions, images, advertisements, data files) and recorded
 * activity (sales, reloads, offline sales, bills, collections, messages, events, fingerprints).
 * Public methods go through the private helpers Execute, ExecuteEach, Insert and Query;
 * ReplacePromotions calls Run directly. Each of these paths takes the instance lock, opens a fresh
 * connection, binds parameters through ToDb and disposes everything before returning. Values
 * written by ToDb are read back by Text, Decimal, Date and NullableDate, so the write and read
 * formats must stay paired. The constructor creates the schema, so the tables exist before any
 * other method runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Data.Sqlite;
using NLog;

namespace DataModel.Repositories
{
    public class EquipmentRepositorySqlite : IEquipmentRepository
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Sentinel used wherever a stored date is missing: in GetLastSalePostedDate,
        /// GetLastCollection and Date, and in the placeholder DataFile that GetAdvertisements
        /// builds.
        /// </summary>
        private static readonly DateTime NeverHappened = DateTime.MinValue.ToUniversalTime();

        /// <summary>
        /// Runs on every construction. Each statement uses IF NOT EXISTS, so an existing file keeps
        /// its tables and rows, and a table that already exists keeps its old columns. Money and
        /// rate columns are TEXT, so the invariant strings from ToDb keep the digits as written:
        /// 1.50 reads back as 1.50, not 1.5.
        /// </summary>
        private const string Schema = @"
CREATE TABLE IF NOT EXISTS Settings (Name TEXT PRIMARY KEY, Value TEXT);
CREATE TABLE IF NOT EXISTS Languages (Code TEXT NOT NULL, Key TEXT NOT NULL, Value TEXT, PRIMARY KEY (Code, Key));
CREATE TABLE IF NOT EXISTS Products (Code TEXT PRIMARY KEY, Id INTEGER, Name TEXT, Price TEXT, Barcodes TEXT, HotButton TEXT,
    TempLock INTEGER NOT NULL DEFAULT 0, Area TEXT, Category TEXT, TaxRate TEXT, Deposit TEXT, Discount TEXT, Fee TEXT, Description TEXT);
CREATE TABLE IF NOT EXISTS ProductImages (ProductCode TEXT NOT NULL, ImageType TEXT NOT NULL, DataFileGuid TEXT, PRIMARY KEY (ProductCode, ImageType));
CREATE TABLE IF NOT EXISTS Promotions (Id INTEGER PRIMARY KEY, Name TEXT, PromotionTypeId INTEGER, StartDate TEXT, EndDate TEXT,
    Amount TEXT, Percent TEXT, Quantity INTEGER);
CREATE TABLE IF NOT EXISTS PromotionProducts (PromotionId INTEGER NOT NULL, ProductCode TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS Advertisements (Id INTEGER PRIMARY KEY, Title TEXT, Description TEXT, StartDate TEXT, EndDate TEXT,
    AdvertisementType INTEGER, ScreenSaver INTEGER, HomeScreen INTEGER, FullScreen INTEGER, ShowTitle INTEGER, DataFileGuid TEXT);
CREATE TABLE IF NOT EXISTS DataFiles (Id TEXT PRIMARY KEY, Data BLOB, Created TEXT, LastAccessed TEXT);
CREATE TABLE IF NOT EXISTS Sales (Id INTEGER PRIMARY KEY AUTOINCREMENT, TransactionId TEXT, TransactionDate TEXT, SaleData TEXT, PostedDate TEXT);
CREATE TABLE IF NOT EXISTS Reloads (Id INTEGER PRIMARY KEY AUTOINCREMENT, TransactionId TEXT, TransactionDate TEXT, Amount TEXT,
    TransactionMethod INTEGER, AccountId TEXT, PostedDate TEXT);
CREATE TABLE IF NOT EXISTS OfflineSales (Id INTEGER PRIMARY KEY AUTOINCREMENT, TransactionId2 TEXT, TransactionDate TEXT, CardSwipeData TEXT,
    SaleData TEXT, NumberOfAttempts INTEGER, TransactionResult TEXT);
CREATE TABLE IF NOT EXISTS Bills (Id INTEGER PRIMARY KEY AUTOINCREMENT, TransactionId TEXT, Denomination TEXT, AcceptedDate TEXT, CollectionId INTEGER);
CREATE TABLE IF NOT EXISTS Collections (Id INTEGER PRIMARY KEY AUTOINCREMENT, CollectionDate TEXT);
CREATE TABLE IF NOT EXISTS Messages (Id INTEGER PRIMARY KEY AUTOINCREMENT, MessageType INTEGER, Recipient TEXT, Subject TEXT, Body TEXT,
    SaleData TEXT, DataFileGuid TEXT, Created TEXT, PostedDate TEXT);
CREATE TABLE IF NOT EXISTS Events (Id INTEGER PRIMARY KEY AUTOINCREMENT, EventType TEXT, Description TEXT, Created TEXT, PostedDate TEXT);
CREATE TABLE IF NOT EXISTS AccountFingerprints (Id INTEGER PRIMARY KEY AUTOINCREMENT, AccountId TEXT UNIQUE, TokenData TEXT, TemplateData TEXT, Created TEXT);
";

        /// <summary>
        /// Every helper opens a new connection from this string, so no connection outlives a single
        /// call.
        /// </summary>
        private readonly string connectionString;
        /// <summary>
        /// Serialises database calls made through this instance; each helper holds it around the
        /// whole open-run-dispose sequence. It is per instance, so two repositories on the same
        /// file do not share it.
        /// </summary>
        private readonly object dbLock = new object();

        public EquipmentRepositorySqlite(string connectionString)
        {
            this.connectionString = connectionString;
            // The builder extracts the Data Source path, and a relative path resolves against the
            // current directory. The folder is created first, because opening the database file
            // needs it to exist; the call does nothing if the folder is already there.
            string folder = Path.GetDirectoryName(Path.GetFullPath(new SqliteConnectionStringBuilder(connectionString).DataSource));
            Directory.CreateDirectory(folder);
            Execute(Schema);
        }

        #region Settings and languages

        public Dictionary<string, string> GetSettings()
        {
            // Name is the primary key, so ToDictionary never meets a duplicate key. A NULL value
            // comes back as a null entry rather than being dropped.
            return Query("SELECT Name, Value FROM Settings", r => new KeyValuePair<string, string>(r.GetString(0), Text(r, 1)))
                .ToDictionary(x => x.Key, x => x.Value);
        }

        public void UpsertSetting(string name, string value)
        {
            Execute("INSERT INTO Settings (Name, Value) VALUES (@name, @value) ON CONFLICT(Name) DO UPDATE SET Value = excluded.Value",
                ("@name", name), ("@value", value));
        }

        public List<Language> GetAllLanguages()
        {
            // A NULL Value is read as an empty string, so callers never get null text here.
            return Query("SELECT Code, Key, Value FROM Languages", r => new Language { Code = r.GetString(0), Key = r.GetString(1), Value = Text(r, 2) ?? "" });
        }

        public void AddLanguages(List<Language> languages)
        {
            // Inserts new (Code, Key) pairs and overwrites the value of existing ones. The whole
            // batch runs in one transaction, so a failure part way applies none of it.
            ExecuteEach(languages,
                "INSERT INTO Languages (Code, Key, Value) VALUES (@code, @key, @value) ON CONFLICT(Code, Key) DO UPDATE SET Value = excluded.Value",
                x => new[] { P("@code", x.Code), P("@key", x.Key), P("@value", x.Value) });
        }

        #endregion

        #region Products, promotions, images

        public List<Product> GetProducts()
        {
            // SELECT * is read by column name in ReadProduct, so the column order of the table
            // does not matter.
            return Query("SELECT * FROM Products ORDER BY Name", ReadProduct);
        }

        public Product GetProduct(string code)
        {
            return Query("SELECT * FROM Products WHERE Code = @code", ReadProduct, ("@code", code)).FirstOrDefault();
        }

        public void UpsertProducts(List<Product> products)
        {
            // The whole list runs in one transaction. An existing Code has every other column
            // overwritten, TempLock included, and a null Barcodes is stored as an empty string.
            ExecuteEach(products,
                @"INSERT INTO Products (Code, Id, Name, Price, Barcodes, HotButton, TempLock, Area, Category, TaxRate, Deposit, Discount, Fee, Description)
                  VALUES (@code, @id, @name, @price, @barcodes, @hotButton, @tempLock, @area, @category, @taxRate, @deposit, @discount, @fee, @description)
                  ON CONFLICT(Code) DO UPDATE SET Id = excluded.Id, Name = excluded.Name, Price = excluded.Price, Barcodes = excluded.Barcodes,
                  HotButton = excluded.HotButton, TempLock = excluded.TempLock, Area = excluded.Area, Category = excluded.Category, TaxRate = excluded.TaxRate,
                  Deposit = excluded.Deposit, Discount = excluded.Discount, Fee = excluded.Fee, Description = excluded.Description",
                x => new[] { P("@code", x.Code), P("@id", x.Id), P("@name", x.Name), P("@price", x.Price), P("@barcodes", x.Barcodes ?? ""),
                    P("@hotButton", x.HotButton), P("@tempLock", x.TempLock), P("@area", x.Area), P("@category", x.Category), P("@taxRate", x.TaxRate),
                    P("@deposit", x.Deposit), P("@discount", x.Discount), P("@fee", x.Fee), P("@description", x.Description) });
        }

        // The products are the given ones: the others go, and each takes its given TempLock.
        public void ReplaceProducts(List<Product> products)
        {
            // These are two steps on separate connections. First, rows whose Code is not in the
            // list are deleted; then the list is upserted. They are not one transaction, so the
            // deletions are already committed when the upsert starts.
            DeleteAllBut("Products", "Code", products.Select(p => p.Code));
            UpsertProducts(products);
        }

        public void SetTempLock(string area, bool tempLock)
        {
            // Applies to every product in the area at once. UpsertProducts and ReplaceProducts
            // later overwrite it with each product's own TempLock.
            Execute("UPDATE Products SET TempLock = @tempLock WHERE Area = @area", ("@tempLock", tempLock), ("@area", area));
        }

        public List<Promotion> GetPromotions()
        {
            // Missing dates come back as null and a missing Amount or Percent as 0.
            // PromotionTypeId is cast from its stored integer without being checked against the
            // enum.
            List<Promotion> promotions = Query("SELECT Id, Name, PromotionTypeId, StartDate, EndDate, Amount, Percent, Quantity FROM Promotions",
                r => new Promotion
                {
                    Id = r.GetInt32(0),
                    Name = Text(r, 1),
                    PromotionTypeId = (PromotionTypes)r.GetInt32(2),
                    StartDate = NullableDate(r, 3),
                    EndDate = NullableDate(r, 4),
                    Amount = Decimal(r, 5),
                    Percent = Decimal(r, 6),
                    Quantity = r.GetInt32(7)
                });
            // All links are read in one query and matched in memory, so there is no query per
            // promotion. A promotion with no links gets an empty list, not null.
            var products = Query("SELECT PromotionId, ProductCode FROM PromotionProducts", r => new { PromotionId = r.GetInt32(0), ProductCode = r.GetString(1) });
            foreach (Promotion promotion in promotions)
            {
                promotion.PromotionProducts = products.Where(x => x.PromotionId == promotion.Id).Select(x => new PromotionProduct { ProductCode = x.ProductCode }).ToList();
            }
            return promotions;
        }

        public void ReplacePromotions(List<Promotion> promotions)
        {
            // Held for the whole replace, so other calls on this instance wait until the new set
            // is committed. If any statement throws, the transaction is disposed without Commit
            // and the old rows remain.
            lock (dbLock)
            {
                using (SqliteConnection connection = Open())
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    Run(connection, "DELETE FROM PromotionProducts; DELETE FROM Promotions;");
                    foreach (Promotion promotion in promotions)
                    {
                        Run(connection, @"INSERT INTO Promotions (Id, Name, PromotionTypeId, StartDate, EndDate, Amount, Percent, Quantity)
                            VALUES (@id, @name, @type, @start, @end, @amount, @percent, @quantity)",
                            P("@id", promotion.Id), P("@name", promotion.Name), P("@type", (int)promotion.PromotionTypeId), P("@start", promotion.StartDate),
                            P("@end", promotion.EndDate), P("@amount", promotion.Amount), P("@percent", promotion.Percent), P("@quantity", promotion.Quantity));
                        // PromotionProducts must not be null for any promotion, or the loop throws
                        // and the whole replace rolls back. Only ProductCode is taken from each
                        // entry; the promotion's own Id is the link key.
                        foreach (PromotionProduct product in promotion.PromotionProducts)
                        {
                            Run(connection, "INSERT INTO PromotionProducts (PromotionId, ProductCode) VALUES (@id, @code)", P("@id", promotion.Id), P("@code", product.ProductCode));
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        public List<ProductImage> GetProductImages(string productCode)
        {
            // Gives at most one entry per ImageType, since (ProductCode, ImageType) is the key.
            // DataFileGuid refers to a DataFiles row that is not joined here.
            return Query("SELECT ProductCode, ImageType, DataFileGuid FROM ProductImages WHERE ProductCode = @code",
                r => new ProductImage { ProductCode = r.GetString(0), ImageType = r.GetString(1), DataFileGuid = Text(r, 2) }, ("@code", productCode));
        }

        public void UpsertProductImage(ProductImage image)
        {
            // Replaces the image of the same type for that product, or adds it if there is none.
            Execute(@"INSERT INTO ProductImages (ProductCode, ImageType, DataFileGuid) VALUES (@code, @type, @guid)
                      ON CONFLICT(ProductCode, ImageType) DO UPDATE SET DataFileGuid = excluded.DataFileGuid",
                ("@code", image.ProductCode), ("@type", image.ImageType), ("@guid", image.DataFileGuid));
        }

        #endregion

        #region Advertisements and data files

        public List<Advertisement> GetAdvertisements()
        {
            List<Advertisement> advertisements = Query(@"SELECT Id, Title, Description, StartDate, EndDate, AdvertisementType, ScreenSaver, HomeScreen,
                    FullScreen, ShowTitle, DataFileGuid FROM Advertisements",
                r => new Advertisement
                {
                    Id = r.GetInt32(0),
                    Title = Text(r, 1),
                    Description = Text(r, 2),
                    StartDate = NullableDate(r, 3),
                    EndDate = NullableDate(r, 4),
                    AdvertisementType = (AdvertisementTypes)r.GetInt32(5),
                    ScreenSaver = r.GetBoolean(6),
                    HomeScreen = r.GetBoolean(7),
                    FullScreen = r.GetBoolean(8),
                    ShowTitle = r.GetBoolean(9),
                    DataFileGuid = Text(r, 10)
                });
            // Runs one GetDataFile query per advertisement. When no DataFiles row matches,
            // including when DataFileGuid is null, a placeholder is attached: it has the same id,
            // no data and NeverHappened dates. So DataFile is never null in the result.
            foreach (Advertisement advertisement in advertisements)
            {
                advertisement.DataFile = GetDataFile(advertisement.DataFileGuid)
                    ?? new DataFile { Id = advertisement.DataFileGuid, Created = NeverHappened, LastAccessed = NeverHappened };
            }
            return advertisements;
        }

        public void UpsertAdvertisement(Advertisement advertisement)
        {
            // Id is the key. The file's bytes are not written here; storing them is left to
            // UpsertDataFile.
            Execute(@"INSERT INTO Advertisements (Id, Title, Description, StartDate, EndDate, AdvertisementType, ScreenSaver, HomeScreen, FullScreen, ShowTitle, DataFileGuid)
                      VALUES (@id, @title, @description, @start, @end, @type, @screenSaver, @homeScreen, @fullScreen, @showTitle, @guid)
                      ON CONFLICT(Id) DO UPDATE SET Title = excluded.Title, Description = excluded.Description, StartDate = excluded.StartDate,
                      EndDate = excluded.EndDate, AdvertisementType = excluded.AdvertisementType, ScreenSaver = excluded.ScreenSaver,
                      HomeScreen = excluded.HomeScreen, FullScreen = excluded.FullScreen, ShowTitle = excluded.ShowTitle, DataFileGuid = excluded.DataFileGuid",
                ("@id", advertisement.Id), ("@title", advertisement.Title), ("@description", advertisement.Description), ("@start", advertisement.StartDate),
                ("@end", advertisement.EndDate), ("@type", (int)advertisement.AdvertisementType), ("@screenSaver", advertisement.ScreenSaver),
                ("@homeScreen", advertisement.HomeScreen), ("@fullScreen", advertisement.FullScreen), ("@showTitle", advertisement.ShowTitle),
                ("@guid", advertisement.DataFileGuid));
            // Only the file's LastAccessed is written back. If no DataFiles row has that Id, the
            // update changes nothing.
            if (advertisement.DataFile != null)
            {
                Execute("UPDATE DataFiles SET LastAccessed = @lastAccessed WHERE Id = @id", ("@lastAccessed", advertisement.DataFile.LastAccessed), ("@id", advertisement.DataFile.Id));
            }
        }

        public void ReplaceAdvertisements(List<Advertisement> advertisements)
        {
            // Ids are compared as strings: Id 7 becomes "7" on both sides. Each advertisement is
            // then upserted in its own call, and the DataFiles rows of removed advertisements stay
            // in place.
            DeleteAllBut("Advertisements", "Id", advertisements.Select(a => a.Id.ToString()));
            advertisements.ForEach(UpsertAdvertisement);
        }

        public DataFile GetDataFile(string id)
        {
            // Returns null when no row matches. A NULL Data stays null, and a missing date becomes
            // NeverHappened.
            return Query("SELECT Id, Data, Created, LastAccessed FROM DataFiles WHERE Id = @id",
                r => new DataFile { Id = r.GetString(0), Data = r.IsDBNull(1) ? null : (byte[])r.GetValue(1), Created = Date(r, 2), LastAccessed = Date(r, 3) },
                ("@id", id)).FirstOrDefault();
        }

        public void UpsertDataFile(DataFile dataFile)
        {
            // For an existing Id the whole row is replaced, Created included.
            Execute(@"INSERT INTO DataFiles (Id, Data, Created, LastAccessed) VALUES (@id, @data, @created, @lastAccessed)
                      ON CONFLICT(Id) DO UPDATE SET Data = excluded.Data, Created = excluded.Created, LastAccessed = excluded.LastAccessed",
                ("@id", dataFile.Id), ("@data", dataFile.Data), ("@created", dataFile.Created), ("@lastAccessed", dataFile.LastAccessed));
        }

        #endregion

        #region Sales, reloads, offline sales

        public void AddSale(Sale sale)
        {
            // The XML is produced before the new row id is assigned, so the stored SaleData
            // carries whatever Id the sale had on entry. GetUnpostedSales replaces that Id with
            // the row id when reading.
            sale.Id = Insert("INSERT INTO Sales (TransactionId, TransactionDate, SaleData) VALUES (@transactionId, @date, @data)",
                ("@transactionId", sale.TransactionId), ("@date", sale.TransactionDate), ("@data", ToXml(sale)));
        }

        public List<Sale> GetUnpostedSales()
        {
            // Sales come back oldest first by row id. Each is rebuilt from its stored XML, so the
            // Sale type must still deserialise XML written by earlier runs.
            return Query("SELECT Id, SaleData FROM Sales WHERE PostedDate IS NULL ORDER BY Id", r =>
            {
                Sale sale = FromXml<Sale>(r.GetString(1));
                sale.Id = r.GetInt32(0);
                return sale;
            });
        }

        public void MarkSalesPosted(List<Sale> sales)
        {
            // One timestamp covers the whole batch, and all updates run in one transaction. Only
            // each sale's Id is used, so it must be the row id set by AddSale or GetUnpostedSales.
            DateTime now = DateTime.Now;
            ExecuteEach(sales, "UPDATE Sales SET PostedDate = @now WHERE Id = @id", x => new[] { P("@now", now), P("@id", x.Id) });
        }

        public DateTime GetLastSalePostedDate()
        {
            // PostedDate holds round-trip strings, so MAX compares them as text. With no posted
            // sale, MAX yields one row holding NULL; NullableDate turns it into null, and
            // NeverHappened is returned.
            return Query("SELECT MAX(PostedDate) FROM Sales", r => NullableDate(r, 0)).FirstOrDefault() ?? NeverHappened;
        }

        public void AddReload(Reload reload)
        {
            // Follows the same insert-then-last_insert_rowid path as AddSale. Amount is stored as
            // invariant text and the method as its integer.
            reload.Id = Insert(@"INSERT INTO Reloads (TransactionId, TransactionDate, Amount, TransactionMethod, AccountId)
                                 VALUES (@transactionId, @date, @amount, @method, @accountId)",
                ("@transactionId", reload.TransactionId), ("@date", reload.TransactionDate), ("@amount", reload.Amount),
                ("@method", (int)reload.TransactionMethod), ("@accountId", reload.AccountId));
        }

        public List<Reload> GetUnpostedReloads()
        {
            // Unposted reloads come back oldest first. A NULL TransactionDate reads as
            // NeverHappened and a NULL Amount as 0.
            return Query("SELECT Id, TransactionId, TransactionDate, Amount, TransactionMethod, AccountId FROM Reloads WHERE PostedDate IS NULL ORDER BY Id",
                r => new Reload
                {
                    Id = r.GetInt32(0),
                    TransactionId = Text(r, 1),
                    TransactionDate = Date(r, 2),
                    Amount = Decimal(r, 3),
                    TransactionMethod = (TransactionMethod)r.GetInt32(4),
                    AccountId = Text(r, 5)
                });
        }

        public void MarkReloadsPosted(List<Reload> reloads)
        {
            DateTime now = DateTime.Now;
            // Works like MarkSalesPosted: one shared timestamp, one transaction, matched by row
            // Id.
            ExecuteEach(reloads, "UPDATE Reloads SET PostedDate = @now WHERE Id = @id", x => new[] { P("@now", now), P("@id", x.Id) });
        }

        public void UpsertOfflineSale(Transaction transaction)
        {
            // One parameter array serves both branches: the UPDATE refers to @id and the INSERT
            // does not.
            var parameters = new[] { ("@id", (object)transaction.Id), ("@transactionId2", transaction.TransactionId2), ("@date", transaction.TransactionDate),
                ("@card", transaction.CardSwipeData), ("@sale", transaction.SaleData), ("@attempts", transaction.NumberOfAttempts), ("@result", transaction.TransactionResult) };
            // Id 0 marks a transaction not yet stored. The new row id is written back, so a later
            // call with the same object updates that row instead of inserting again.
            if (transaction.Id == 0)
            {
                transaction.Id = Insert(@"INSERT INTO OfflineSales (TransactionId2, TransactionDate, CardSwipeData, SaleData, NumberOfAttempts, TransactionResult)
                                          VALUES (@transactionId2, @date, @card, @sale, @attempts, @result)", parameters);
            }
            else
            {
                Execute(@"UPDATE OfflineSales SET TransactionId2 = @transactionId2, TransactionDate = @date, CardSwipeData = @card, SaleData = @sale,
                          NumberOfAttempts = @attempts, TransactionResult = @result WHERE Id = @id", parameters);
            }
        }

        public List<Transaction> GetOfflineSales()
        {
            // Returns every offline sale, oldest first, whatever its result or attempt count. Rows
            // leave the table only through DeleteOfflineSale.
            return Query("SELECT Id, TransactionId2, TransactionDate, CardSwipeData, SaleData, NumberOfAttempts, TransactionResult FROM OfflineSales ORDER BY Id",
                r => new Transaction
                {
                    Id = r.GetInt32(0),
                    TransactionId2 = Text(r, 1),
                    TransactionDate = Date(r, 2),
                    CardSwipeData = Text(r, 3),
                    SaleData = Text(r, 4),
                    NumberOfAttempts = r.GetInt32(5),
                    TransactionResult = Text(r, 6)
                });
        }

        public void DeleteOfflineSale(Transaction transaction)
        {
            // Only the Id is used; an Id with no row deletes nothing.
            Execute("DELETE FROM OfflineSales WHERE Id = @id", ("@id", transaction.Id));
        }

        #endregion

        #region Bills and collections

        public void UpsertBills(List<Bill> bills)
        {
            // Each bill is stored through its own call and connection, not in one transaction. Id
            // 0 means a new row, and the generated id is written back into the bill.
            foreach (Bill bill in bills)
            {
                var parameters = new[] { ("@id", (object)bill.Id), ("@transactionId", bill.TransactionId), ("@denomination", bill.Denomination), ("@date", bill.AcceptedDate) };
                if (bill.Id == 0)
                {
                    bill.Id = Insert("INSERT INTO Bills (TransactionId, Denomination, AcceptedDate) VALUES (@transactionId, @denomination, @date)", parameters);
                }
                else
                {
                    Execute("UPDATE Bills SET TransactionId = @transactionId, Denomination = @denomination, AcceptedDate = @date WHERE Id = @id", parameters);
                }
            }
        }

        public List<Bill> GetUncollectedBills()
        {
            // A bill counts as uncollected until AddCollection sets its CollectionId.
            return Query("SELECT Id, TransactionId, Denomination, AcceptedDate FROM Bills WHERE CollectionId IS NULL ORDER BY Id",
                r => new Bill { Id = r.GetInt32(0), TransactionId = Text(r, 1), Denomination = Decimal(r, 2), AcceptedDate = Date(r, 3) });
        }

        public void AddCollection(DateTime collectionDate, List<Bill> bills)
        {
            // The collection row is inserted first so that its id can be stamped on the bills. The
            // bill updates then run in a transaction of their own, separate from this insert.
            int collectionId = Insert("INSERT INTO Collections (CollectionDate) VALUES (@date)", ("@date", collectionDate));
            ExecuteEach(bills, "UPDATE Bills SET CollectionId = @collectionId WHERE Id = @id", x => new[] { P("@collectionId", collectionId), P("@id", x.Id) });
        }

        public DateTime GetLastCollection()
        {
            // The latest collection is the one with the highest row id, not the latest date. With
            // no rows, NeverHappened is returned.
            return Query("SELECT CollectionDate FROM Collections ORDER BY Id DESC LIMIT 1", r => Date(r, 0)).DefaultIfEmpty(NeverHappened).First();
        }

        #endregion

        #region Messages, events, fingerprints

        public void AddMessage(MessageTypes type, string recipient, string subject, string body = "", Sale sale = null, string dataFileGuid = "")
        {
            // A null sale is stored as NULL; otherwise it is stored in the same XML form AddSale
            // uses. Created is local time from DateTime.Now.
            Insert(@"INSERT INTO Messages (MessageType, Recipient, Subject, Body, SaleData, DataFileGuid, Created)
                     VALUES (@type, @recipient, @subject, @body, @sale, @guid, @created)",
                ("@type", (int)type), ("@recipient", recipient), ("@subject", subject), ("@body", body),
                ("@sale", sale == null ? null : ToXml(sale)), ("@guid", dataFileGuid), ("@created", DateTime.Now));
        }

        public List<Message> GetUnpostedMessages()
        {
            // A NULL SaleData yields a null Sale; otherwise the XML is deserialised as in
            // GetUnpostedSales.
            return Query("SELECT Id, MessageType, Recipient, Subject, Body, SaleData, DataFileGuid, Created FROM Messages WHERE PostedDate IS NULL ORDER BY Id",
                r => new Message
                {
                    Id = r.GetInt32(0),
                    MessageType = (MessageTypes)r.GetInt32(1),
                    Recipient = Text(r, 2),
                    Subject = Text(r, 3),
                    Body = Text(r, 4),
                    Sale = r.IsDBNull(5) ? null : FromXml<Sale>(r.GetString(5)),
                    DataFileGuid = Text(r, 6),
                    Created = Date(r, 7)
                });
        }

        public void MarkMessagesPosted(List<Message> messages)
        {
            DateTime now = DateTime.Now;
            // Works like MarkSalesPosted: one shared timestamp for the batch, one transaction,
            // matched by row Id.
            ExecuteEach(messages, "UPDATE Messages SET PostedDate = @now WHERE Id = @id", x => new[] { P("@now", now), P("@id", x.Id) });
        }

        public void AddEvent(string eventType, string description)
        {
            // Created is local time. The event stays unposted until MarkEventsPosted stamps it.
            Insert("INSERT INTO Events (EventType, Description, Created) VALUES (@type, @description, @created)",
                ("@type", eventType), ("@description", description), ("@created", DateTime.Now));
        }

        public List<KioskEvent> GetUnpostedEvents()
        {
            return Query("SELECT Id, EventType, Description, Created FROM Events WHERE PostedDate IS NULL ORDER BY Id",
                r => new KioskEvent { Id = r.GetInt32(0), EventType = Text(r, 1), Description = Text(r, 2), Created = Date(r, 3) });
        }

        public void MarkEventsPosted(List<KioskEvent> events)
        {
            DateTime now = DateTime.Now;
            ExecuteEach(events, "UPDATE Events SET PostedDate = @now WHERE Id = @id", x => new[] { P("@now", now), P("@id", x.Id) });
        }

        public void UpsertAccountFingerprint(AccountFingerprint fingerprint)
        {
            // The trailing SELECT makes Insert skip its own last_insert_rowid query and return the
            // Id looked up by AccountId. This matters when the account already exists: the ON
            // CONFLICT update keeps the existing row and its Id, and last_insert_rowid is not
            // changed by an update. Example: a second fingerprint for an account stored in row 3
            // updates row 3, and 3 is returned.
            fingerprint.Id = Insert(@"INSERT INTO AccountFingerprints (AccountId, TokenData, TemplateData, Created) VALUES (@accountId, @token, @template, @created)
                                      ON CONFLICT(AccountId) DO UPDATE SET TokenData = excluded.TokenData, TemplateData = excluded.TemplateData, Created = excluded.Created;
                                      SELECT Id FROM AccountFingerprints WHERE AccountId = @accountId",
                ("@accountId", fingerprint.AccountId), ("@token", fingerprint.TokenData), ("@template", fingerprint.TemplateData), ("@created", fingerprint.Created));
        }

        public List<AccountFingerprint> GetAccountFingerprints()
        {
            return Query("SELECT Id, AccountId, TokenData, TemplateData, Created FROM AccountFingerprints ORDER BY Id",
                r => new AccountFingerprint { Id = r.GetInt32(0), AccountId = Text(r, 1), TokenData = Text(r, 2), TemplateData = Text(r, 3), Created = Date(r, 4) });
        }

        public void DeleteAccountFingerprint(string accountId)
        {
            // Removes at most one row, since AccountId is UNIQUE.
            Execute("DELETE FROM AccountFingerprints WHERE AccountId = @accountId", ("@accountId", accountId));
        }

        #endregion

        public void ClearContent()
        {
            logger.Info("Clearing the synchronised content");
            // Deletes the six content tables in one multi-statement command. Settings, languages
            // and the recorded activity tables are left as they are.
            Execute("DELETE FROM Products; DELETE FROM ProductImages; DELETE FROM PromotionProducts; DELETE FROM Promotions; DELETE FROM Advertisements; DELETE FROM DataFiles;");
        }

        #region SQLite helpers

        /// <summary>
        /// Returned already open; every caller disposes it with using.
        /// </summary>
        private SqliteConnection Open()
        {
            var connection = new SqliteConnection(connectionString);
            connection.Open();
            return connection;
        }

        private static (string, object) P(string name, object value)
        {
            return (name, value);
        }

        /// <summary>
        /// Maps CLR values to what SQLite stores: null to NULL, DateTime to its round-trip "o"
        /// string, decimal to invariant text and bool to 1 or 0. Other values, such as ints,
        /// strings and byte arrays, pass through unchanged. Example: 2.5m becomes "2.5", and true
        /// becomes 1, which GetBoolean reads back as true.
        /// </summary>
        private static object ToDb(object value)
        {
            switch (value)
            {
                case null:
                    return DBNull.Value;
                case DateTime date:
                    // The "o" format keeps the Kind: a UTC value ends in Z and a local value
                    // carries its offset, so NullableDate can rebuild the same Kind.
                    return date.ToString("o", CultureInfo.InvariantCulture);
                case decimal number:
                    return number.ToString(CultureInfo.InvariantCulture);
                case bool flag:
                    return flag ? 1 : 0;
                default:
                    return value;
            }
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, (string, object)[] parameters)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            foreach ((string name, object value) in parameters)
            {
                // Every value passes through ToDb; callers cast enums to int before they get here.
                command.Parameters.AddWithValue(name, ToDb(value));
            }
            return command;
        }

        private static void Run(SqliteConnection connection, string sql, params (string, object)[] parameters)
        {
            // The command is disposed after each statement. Run neither opens a connection nor
            // locks, so callers supply an open connection and hold dbLock, as Execute, ExecuteEach
            // and ReplacePromotions do.
            using (SqliteCommand command = Command(connection, sql, parameters))
            {
                command.ExecuteNonQuery();
            }
        }

        // Deletes the rows of the table whose key is not among the kept ones.
        private void DeleteAllBut(string table, string key, IEnumerable<string> kept)
        {
            // Existing keys are read with Convert.ToString in invariant culture, so an integer key
            // 12 becomes "12" and matches the caller's Id.ToString(). Query returns a finished
            // list, so no reader is open while the deletes run, one Execute per missing key. The
            // table and key names go into the SQL text itself; only the key value is a parameter.
            var keep = new HashSet<string>(kept);
            foreach (string gone in Query($"SELECT {key} FROM {table}", r => Convert.ToString(r.GetValue(0), CultureInfo.InvariantCulture)).Where(k => !keep.Contains(k)))
            {
                // The bound key is text even for an integer column. SQLite applies the column's
                // numeric affinity to the comparison, so "12" still matches row 12.
                Execute($"DELETE FROM {table} WHERE {key} = @key", ("@key", gone));
            }
        }

        private void Execute(string sql, params (string, object)[] parameters)
        {
            lock (dbLock)
            {
                using (SqliteConnection connection = Open())
                {
                    Run(connection, sql, parameters);
                }
            }
        }

        /// <summary>
        /// Opens one connection and one transaction for the whole list, runs the statement once per
        /// item with that item's parameters, and commits at the end. An empty list commits an empty
        /// transaction. An exception skips Commit, so disposal rolls back every item.
        /// </summary>
        private void ExecuteEach<T>(IEnumerable<T> items, string sql, Func<T, (string, object)[]> parameters)
        {
            lock (dbLock)
            {
                using (SqliteConnection connection = Open())
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    foreach (T item in items)
                    {
                        Run(connection, sql, parameters(item));
                    }
                    transaction.Commit();
                }
            }
        }

        // Runs an INSERT and returns the id of the new row (or the value of the SELECT that follows it).
        private int Insert(string sql, params (string, object)[] parameters)
        {
            // The lock and a private connection tie last_insert_rowid to this INSERT, since it
            // reports the last insert made on that connection. The SELECT check is a plain,
            // case-sensitive substring test. Convert.ToInt32 throws if the returned id exceeds the
            // int range.
            lock (dbLock)
            {
                using (SqliteConnection connection = Open())
                using (SqliteCommand command = Command(connection, sql.Contains("SELECT") ? sql : sql + "; SELECT last_insert_rowid();", parameters))
                {
                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
        }

        private List<T> Query<T>(string sql, Func<SqliteDataReader, T> read, params (string, object)[] parameters)
        {
            // Rows are copied into the list before the reader and connection are disposed. The
            // read delegate therefore runs under the lock, and callers get a complete list; no
            // rows gives an empty list, never null.
            var result = new List<T>();
            lock (dbLock)
            {
                using (SqliteConnection connection = Open())
                using (SqliteCommand command = Command(connection, sql, parameters))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(read(reader));
                    }
                }
            }
            return result;
        }

        private static Product ReadProduct(SqliteDataReader r)
        {
            // A NULL Id reads as 0 and a NULL Name or Barcodes as an empty string. Other text
            // columns stay null, and a NULL money or rate column reads as 0.
            return new Product
            {
                Code = Text(r, "Code"),
                Id = r.IsDBNull(r.GetOrdinal("Id")) ? 0 : r.GetInt32(r.GetOrdinal("Id")),
                Name = Text(r, "Name") ?? "",
                Price = Decimal(r, r.GetOrdinal("Price")),
                Barcodes = Text(r, "Barcodes") ?? "",
                HotButton = Text(r, "HotButton"),
                TempLock = r.GetBoolean(r.GetOrdinal("TempLock")),
                Area = Text(r, "Area"),
                Category = Text(r, "Category"),
                TaxRate = Decimal(r, r.GetOrdinal("TaxRate")),
                Deposit = Decimal(r, r.GetOrdinal("Deposit")),
                Discount = Decimal(r, r.GetOrdinal("Discount")),
                Fee = Decimal(r, r.GetOrdinal("Fee")),
                Description = Text(r, "Description")
            };
        }

        private static string Text(SqliteDataReader r, string column)
        {
            return Text(r, r.GetOrdinal(column));
        }

        private static string Text(SqliteDataReader r, int i)
        {
            return r.IsDBNull(i) ? null : r.GetString(i);
        }

        private static decimal Decimal(SqliteDataReader r, int i)
        {
            // NULL becomes 0. Otherwise the text is parsed with NumberStyles.Any in invariant
            // culture, the reverse of ToDb, so "1.50" gives 1.50m.
            return r.IsDBNull(i) ? 0M : decimal.Parse(r.GetString(i), NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        private static DateTime Date(SqliteDataReader r, int i)
        {
            return NullableDate(r, i) ?? NeverHappened;
        }

        private static DateTime? NullableDate(SqliteDataReader r, int i)
        {
            // RoundtripKind restores the Kind written by ToDb's "o" format: a string ending in Z
            // comes back as Utc. Text in a form that cannot be parsed throws FormatException.
            return r.IsDBNull(i) ? (DateTime?)null : DateTime.Parse(r.GetString(i), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        private static string ToXml<T>(T value)
        {
            using (var writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                // The serializer is built for the declared type T, and the resulting string is
                // what SaleData stores.
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        private static T FromXml<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                // The reverse of ToXml. Malformed or mismatched XML makes Deserialize throw
                // InvalidOperationException.
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        #endregion
    }
}
