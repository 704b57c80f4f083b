/*
 * Covers JSON backup, restore and CSV export. Photos live as files beside the ledger and travel
 * inside the backup as base64 text keyed by file name. Restoring gives them new names. A backup
 * with a photo missing or an invalid movement is refused before anything on disk changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Xunit;
namespace PelmeFen.Tests {
    public class BackupTests {
        /// <summary>
        /// One account, two movements sharing photo a, the second also holding photo b.
        /// </summary>
        static void WithPhotos(Store s) {
            // ImportImage copies each PNG into the store and returns the name that the movements
            // then refer to.
            string a = s.ImportImage(Ui.Picture(s.Folder, 40, 30)), b = s.ImportImage(Ui.Picture(s.Folder, 30, 40));
            s.Change(d => { d.Accounts.Add(new Account { Id = 1, Name = "Ayşe" }); d.Movements.Add(new Movement { Id = 1, AccountId = 1, Cents = 125050, Day = "2026-03-01", Images = { a } }); d.Movements.Add(new Movement { Id = 2, AccountId = 1, Type = "payment", Cents = 50, Day = "2026-03-02", Images = { a, b } }); });
        }
        [Fact] public void BackupHoldsTheLedgerAndEachPhotoOnce() {
            using (var ui = new Ui(WithPhotos)) {
                string file = Path.Combine(ui.Folder, "yedek.json");
                ui.Press("JSON yedek al", Ui.File(file), ui.Ok());
                var backup = new JavaScriptSerializer().Deserialize<Backup>(File.ReadAllText(file));
                var names = ui.Store.Data.Movements[1].Images;
                // Movement 2 refers to both photos, so its list matches the backup's keys: photo
                // a, shared by two movements, is written once.
                Assert.Equal(names, backup.Images.Keys);
                foreach (var n in names) Assert.Equal(File.ReadAllBytes(ui.Store.ImagePath(n)), Convert.FromBase64String(backup.Images[n]));
                Assert.Equal("Ayşe", backup.Data.Accounts.Single().Name); Assert.Equal(2, backup.Data.Movements.Count);
                Assert.Equal(new[] { "Görseller dahil yedek kaydedildi." }, ui.Said);
            }
        }
        [Fact] public void RestoreBringsBackTheLedgerAndPhotosUnderNewNames() {
            using (var ui = new Ui()) {
                // The source store sits in a subfolder, so its images stay apart from the folder
                // Ui.Images reads.
                var old = new Store(Path.Combine(ui.Folder, "eski")); WithPhotos(old);
                string file = Path.Combine(ui.Folder, "yedek.json"); old.Export(file);
                ui.Press("Yedekten geri yükle", Ui.File(file), ui.Yes());
                Assert.Equal(new[] { "Ayşe" }, Ui.Column(ui.Accounts, "Name")); Assert.Equal(2, ui.History.Rows.Count);
                var before = old.Data.Movements.SelectMany(m => m.Images).ToList(); var after = new Store(ui.Folder).Data.Movements.SelectMany(m => m.Images).ToList();
                // Three references come back, the first two still share one name, and no old name
                // is reused.
                Assert.Equal(3, after.Count); Assert.Equal(after[0], after[1]); Assert.Empty(after.Intersect(before));
                for (int i = 0; i < 3; i++) Assert.Equal(File.ReadAllBytes(old.ImagePath(before[i])), File.ReadAllBytes(ui.Store.ImagePath(after[i])));
                // Only two files exist, because the shared photo is restored once.
                Assert.Equal(2, ui.Images().Length);
            }
        }
        [Fact] public void BrokenBackupIsRefusedAndChangesNothing() {
            using (var ui = new Ui(WithPhotos)) {
                string file = Path.Combine(ui.Folder, "yedek.json"), ledger = Path.Combine(ui.Folder, "defter.json"); ui.Store.Export(file);
                string text = File.ReadAllText(file), b = ui.Store.Data.Movements[1].Images[1];
                byte[] before = File.ReadAllBytes(ledger); var images = ui.Images();
                // Renaming b's key leaves movement 2 pointing at a photo with no data in the
                // backup.
                File.WriteAllText(file, text.Replace("\"" + b + "\":", "\"" + new string('0', 32) + ".jpg\":"));
                ui.Press("Yedekten geri yükle", Ui.File(file), ui.Yes(), ui.Ok());
                File.WriteAllText(file, text.Replace("\"Cents\":125050", "\"Cents\":0"));
                ui.Press("Yedekten geri yükle", Ui.File(file), ui.Yes(), ui.Ok());
                // Said[0] and Said[2] are the restore confirmations, so the two errors sit at
                // indexes 1 and 3.
                Assert.Equal(new[] { "Yedekte eksik görsel var.", "Geçersiz işlem kaydı." }, new[] { ui.Said[1], ui.Said[3] });
                Assert.Equal(before, File.ReadAllBytes(ledger)); Assert.Equal(images, ui.Images());
            }
        }
        [Fact] public void CsvIsQuotedTurkishAndInLocalTime() {
            using (var ui = new Ui(s => s.Change(d => { d.Accounts.Add(new Account { Id = 1, Name = "Ayşe" }); d.Movements.Add(new Movement { Id = 1, AccountId = 1, Cents = 125050, Day = "2026-03-01", Note = "=1+1", Created = new DateTime(2026, 3, 1, 14, 7, 0, DateTimeKind.Local) }); d.Movements.Add(new Movement { Id = 2, Type = "in", Cents = 500, Day = "2026-03-02", Note = "a \"b\"", Voided = true, Created = new DateTime(2026, 3, 2, 9, 30, 0, DateTimeKind.Local) }); }))) {
                string file = Path.Combine(ui.Folder, "hareketler.csv");
                ui.Press("CSV dışa aktar", Ui.File(file));
                Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, File.ReadAllBytes(file).Take(3));
                // The file starts with a UTF-8 byte order mark, and every field is quoted and
                // separated by semicolons. A note starting with = gets a leading apostrophe, and
                // inner quotes are doubled. The movement with no account shows as Kasa, and 125050
                // cents prints as 1250,50.
                Assert.Equal(new[] { "Tarih;Saat;Hesap;Tür;Tutar;Vade;Not;Durum", "\"2026-03-01\";\"14:07\";\"Ayşe\";\"Borç\";\"1250,50\";\"\";\"'=1+1\";\"Geçerli\"", "\"2026-03-02\";\"09:30\";\"Kasa\";\"Nakit girişi\";\"5,00\";\"\";\"a \"\"b\"\"\";\"İptal\"" }, File.ReadAllLines(file));
            }
        }
    }
}
