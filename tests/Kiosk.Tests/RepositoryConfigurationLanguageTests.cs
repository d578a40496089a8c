/*
 * Checks persistence and settings lookup. EquipmentRepositorySqlite must keep products, sales and
 * bills across a reopen of the same database file. ConfigurationService must layer stored values
 * over an XML file and fall back to caller defaults. LanguageService must resolve keys for the
 * current language, with database entries winning over file entries. Each test instance has its
 * own temp folder, with the SQLite file in a Database subfolder, and Dispose clears the connection
 * pools before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DataModel;
using DataModel.Repositories;
using Microsoft.Data.Sqlite;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Language;
using Xunit;

namespace Kiosk.Tests
{
    public class RepositoryConfigurationLanguageTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "kiosk-a-" + Guid.NewGuid().ToString("N"));
        private readonly string connectionString;

        public RepositoryConfigurationLanguageTests()
        {
            connectionString = $"Data Source={Path.Combine(folder, "Database", "EquipmentDB.sqlite")}";
        }

        public void Dispose()
        {
            // Pooled connections keep the database file open; clearing them lets the recursive
            // delete succeed.
            SqliteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RepositoryKeepsProductsSalesAndBillsAcrossReopen()
        {
            var repository = new EquipmentRepositorySqlite(connectionString);
            repository.UpsertProducts(new List<Product> { new Product { Id = 7, Code = "P1", Name = "Cola", Price = 1.25M, Barcodes = "0123,0456", TaxRate = 8.25M, Area = "Fridge" } });
            // This lock does not survive the next upsert: the replacement product has TempLock
            // false, and the reopened product reads false.
            repository.SetTempLock("Fridge", true);
            // Same Id and Code as before, so this updates P1 rather than adding a second product.
            // Name, price and barcodes are replaced, and GetProducts still returns one product.
            repository.UpsertProducts(new List<Product> { new Product { Id = 7, Code = "P1", Name = "Cola Zero", Price = 1.5M, Barcodes = "0123", Area = "Fridge" } });
            var date = new DateTime(2024, 5, 6, 7, 8, 9);
            repository.AddSale(new Sale
            {
                TransactionId = "T1",
                TransactionDate = date,
                PaymentTypeId = PaymentTypes.CreditCard,
                GrandTotal = 3M,
                SaleItems = new List<SaleItem> { new SaleItem { ProductCode = "P1", ProductName = "Cola", Quantity = 2, Price = 1.5M } }
            });
            repository.UpsertBills(new List<Bill> { new Bill { TransactionId = "T2", Denomination = 5M, AcceptedDate = date } });
            // Closes the pooled connections so the next repository reopens the file instead of
            // reusing a live connection.
            SqliteConnection.ClearAllPools();

            repository = new EquipmentRepositorySqlite(connectionString);
            Product product = repository.GetProduct("P1");
            Assert.Equal(("Cola Zero", 1.5M, "0123", false), (product.Name, product.Price, product.Barcodes, product.TempLock));
            Assert.Single(repository.GetProducts());

            Sale sale = Assert.Single(repository.GetUnpostedSales());
            Assert.Equal(("T1", date, PaymentTypes.CreditCard, 3M), (sale.TransactionId, sale.TransactionDate, sale.PaymentTypeId, sale.GrandTotal));
            Assert.Equal(("P1", 2, 1.5M), (sale.SaleItems[0].ProductCode, sale.SaleItems[0].Quantity, sale.SaleItems[0].Price));
            // MinValue in UTC means no sale has been posted yet; marking the sale posted moves it
            // off that value.
            Assert.Equal(DateTime.MinValue.ToUniversalTime(), repository.GetLastSalePostedDate());
            repository.MarkSalesPosted(new List<Sale> { sale });
            Assert.Empty(repository.GetUnpostedSales());
            Assert.NotEqual(DateTime.MinValue.ToUniversalTime(), repository.GetLastSalePostedDate());

            Bill bill = Assert.Single(repository.GetUncollectedBills());
            Assert.Equal(("T2", 5M, date), (bill.TransactionId, bill.Denomination, bill.AcceptedDate));
            Assert.Equal(DateTime.MinValue.ToUniversalTime(), repository.GetLastCollection());
            // AddCollection takes the collection date from its caller, and GetLastCollection
            // returns exactly that date afterwards.
            repository.AddCollection(date, new List<Bill> { bill });
            Assert.Empty(repository.GetUncollectedBills());
            Assert.Equal(date, repository.GetLastCollection());
        }

        [Fact]
        public void ConfigurationSavedInDbWinsOverFileAndMissingGivesDefault()
        {
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "Configuration.xml");
            File.WriteAllText(file, "<Configuration><Setting name=\"OUTOFSERVICELOCKENABLED\" value=\"false\" />"
                + "<Setting name=\"THEME\" value=\"glam\" /><Setting name=\"DISPLAYRECEIPTTIMEOUT\" value=\"x\" /></Configuration>");
            var config = new ConfigurationService("TEST", new EquipmentRepositorySqlite(connectionString));
            // The database gets true under the first service, while the file says false.
            config.SaveToDB(SettingNames.OUTOFSERVICELOCKENABLED, "true", true, false);

            // After a restart: DB first, then the file, as IocContainer does.
            config = new ConfigurationService("OTHER", new EquipmentRepositorySqlite(connectionString));
            config.LoadFromDB();
            config.LoadFromFile(file);
            // The file's false does not override the stored true, so loading the file after the
            // database keeps the database's values.
            Assert.True(config.GetValue(SettingNames.OUTOFSERVICELOCKENABLED, false));
            // The file's lowercase glam still maps to themeTypes.Glam.
            Assert.Equal(themeTypes.Glam, config.GetValue(SettingNames.THEME, themeTypes.Default));
            // The unparseable value x falls back to the caller's default of 5.
            Assert.Equal(5, config.GetValue(SettingNames.DISPLAYRECEIPTTIMEOUT, 5));
            // A setting absent from both sources and asked for without a default gives null.
            Assert.Null(config.GetValue(SettingNames.PASSWORD));
            Assert.Equal(30, config.GetValue(SettingNames.CREDITHANDLER_TRANSACTIONTIMEOUTSECONDS, 30));
            // NAME returns the name passed to this service's constructor.
            Assert.Equal("OTHER", config.GetValue(SettingNames.NAME));
        }

        [Fact]
        public void LanguageChangeReachesTheLanguageAndDbStringsWin()
        {
            Directory.CreateDirectory(folder);
            string english = Path.Combine(folder, "Language.en_US.xml");
            string french = Path.Combine(folder, "Language.fr_FR.xml");
            File.WriteAllText(english, "<Language code=\"en_US\"><Entry key=\"CANCEL\">Cancel</Entry><Entry key=\"OK\">OK</Entry><Entry key=\"YES\">Yes</Entry></Language>");
            File.WriteAllText(french, "<Language code=\"fr_FR\"><Entry key=\"CANCEL\">Annuler</Entry><Entry key=\"OK\">D'accord</Entry></Language>");
            var repository = new EquipmentRepositorySqlite(connectionString);
            var languageService = new LanguageService(Iso639languages.en_US, repository);
            // Both files are loaded at once, so English stays available while French is the
            // current language.
            languageService.LoadFromFile(new[] { english, french });
            // The entry's code is written fr_fr in lowercase, yet it is expected to override the
            // French file's OK.
            repository.AddLanguages(new List<DataModel.Language> { new DataModel.Language { Code = "fr_fr", Key = "OK", Value = "Oui, d'accord" } });
            // LoadFromDB runs after the files, and its value wins for that key.
            languageService.LoadFromDB();

            Assert.Equal("Cancel", languageService.GetValue("CANCEL"));
            languageService.ChangeLanguage(Iso639languages.fr);
            Assert.Equal("Annuler", languageService.GetValue("CANCEL"));
            Assert.Equal("Oui, d'accord", languageService.GetValue("OK"));
            // YES has no French entry, so the English value is returned.
            Assert.Equal("Yes", languageService.GetValue("YES"));
            // A key missing from every language gives null.
            Assert.Null(languageService.GetValue("NO_SUCH_KEY"));
            languageService.ChangeLanguage(Iso639languages.en);
            Assert.Equal("OK", languageService.GetValue("OK"));
        }
    }
}
