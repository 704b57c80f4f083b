/*
 * Exercises entering, cancelling and voiding movements on the account and cash tabs. Amounts are
 * parsed from Turkish text into whole cents. Photos added in the editor are stored as resized
 * JPEGs in the images folder and are gone again if the editor is cancelled. Cash movements carry
 * account id 0 and keep their own totals apart from customer balances.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
namespace PelmeFen.Tests {
    public class MovementTests {
        const string Amount = "Tutar · örnek 1250,50", AddPhoto = "Galeri / dosyadan fotoğraf ekle";
        static void Customer(Store s) { s.Change(d => d.Accounts.Add(new Account { Id = 1, Name = "Ayşe" })); }
        /// <summary>
        /// "1250,50" becomes 125050 cents, and zero is refused with a plain Exception, the exact
        /// type Assert.Throws requires.
        /// </summary>
        [Fact] public void ParseTakesTurkishAmountsAndRefusesZero() { Assert.Equal(125050, Rules.Parse("1250,50")); Assert.Throws<Exception>(() => Rules.Parse("0")); }
        [Fact] public void DebtAndPaymentMoveTheBalance() {
            using (var ui = new Ui(Customer)) {
                // "12,345" has three decimals and is refused. The editor stays open for the next
                // reply, which ticks the optional due date and saves 1250,50.
                ui.Press("+ Borç", Ui.Save(Amount, "12,345"), ui.Ok(), f => { var due = Ui.Field<DateTimePicker>(f, "Vade · isteğe bağlı"); due.Checked = true; due.Value = new DateTime(2027, 1, 15); Ui.Save(Amount, "1250,50")(f); });
                // The payment editor has no due date field, so Due is stored empty.
                ui.Press("Tahsilat / ödeme", f => { Assert.DoesNotContain(Ui.All<Label>(f), l => l.Text.StartsWith("Vade")); Ui.Save(Amount, "250")(f); });
                Assert.Equal(new[] { "Tutar 0'dan büyük olmalı. Örnek: 1250,50" }, ui.Said);
                var ms = new Store(ui.Folder).Data.Movements;
                Assert.Equal(new[] { "debt 125050 2027-01-15", "payment 25000 " }, ms.Select(m => m.Type + " " + m.Cents + " " + m.Due));
                // 125050 − 25000 = 100050 cents, shown with a dot as the thousands separator.
                Assert.Equal("Ayşe · 1.000,50 ₺", ui.Label("Ayşe"));
            }
        }
        [Fact] public void MovementNeedsAnOpenSelectedAccount() {
            using (var ui = new Ui(s => { Customer(s); s.Change(d => d.Accounts.Add(new Account { Id = 2, Name = "Eski", Archived = true })); })) {
                ui.Search.Text = "yok"; ui.Press("+ Borç", ui.Ok());
                ui.Search.Text = ""; ui.Archived.Checked = true;
                Ui.Select(ui.Accounts, 0); ui.Press("Tahsilat / ödeme", ui.Ok());
                Assert.Equal(new[] { "Önce müşteri seçin.", "Önce hesabı arşivden geri getirin." }, ui.Said);
                Assert.Empty(ui.Store.Data.Movements);
            }
        }
        [Fact] public void CancelledMovementLeavesNoPhoto() {
            using (var ui = new Ui(Customer)) {
                // The photo button opens a file dialog while the first reply is still running, and
                // the timer answers it with the second reply. The "1 / 3 görsel" label confirms
                // the photo was taken before Vazgeç is pressed.
                ui.Press("+ Borç", f => { Ui.Find<Button>(f, b => b.Text == AddPhoto).PerformClick(); Ui.Find<Label>(f, l => l.Text == "1 / 3 görsel"); Ui.Cancel()(f); }, Ui.File(Ui.Picture(ui.Folder, 40, 30)));
                Assert.Empty(ui.Images()); Assert.Empty(ui.Store.Data.Movements);
            }
        }
        [Fact] public void PhotoIsKeptAsASmallJpegAndShown() {
            using (var ui = new Ui(Customer)) {
                // The 3200×2000 picture is stored at 1600×1000, keeping its shape.
                ui.Press("+ Borç", f => { Ui.Find<Button>(f, b => b.Text == AddPhoto).PerformClick(); Ui.Save(Amount, "5")(f); }, Ui.File(Ui.Picture(ui.Folder, 3200, 2000)));
                ui.Press("Tahsilat / ödeme", Ui.Save(Amount, "1"));
                string name = ui.Store.Data.Movements[0].Images.Single();
                Assert.Matches("^[a-f0-9]{32}\\.jpg$", name); Assert.Equal(new[] { name }, ui.Images());
                using (var img = Image.FromFile(ui.Store.ImagePath(name))) { Assert.Equal(ImageFormat.Jpeg, img.RawFormat); Assert.Equal(new Size(1600, 1000), img.Size); }
                // History lists newest first: row 0 is the payment with no photo, and row 1 is the
                // debt with one.
                Assert.Equal(new[] { "0", "1" }, Ui.Column(ui.History, "Görsel"));
                Ui.Select(ui.History, 1); ui.Press("Görselleri aç", f => { Assert.Single(Ui.All<PictureBox>(f)); f.Close(); });
                Ui.Select(ui.History, 0); ui.Press("Görselleri aç", ui.Ok());
                Assert.Equal(new[] { "Bu kayıtta görsel yok." }, ui.Said);
            }
        }
        [Fact] public void SaatShowsLocalTimeAfterReopen() {
            using (var ui = new Ui(Customer)) {
                // Taking the time both before and after saving allows for the minute turning in
                // between. Open then reloads the ledger from disk.
                string before = DateTime.Now.ToString("HH:mm");
                ui.Press("+ Borç", Ui.Save(Amount, "10"));
                string after = DateTime.Now.ToString("HH:mm");
                ui.Open();
                Assert.Contains(Ui.Column(ui.History, "Saat").Single(), new[] { before, after });
            }
        }
        [Fact] public void VoidKeepsTheMovementAndLeavesTheBalance() {
            using (var ui = new Ui(s => { Customer(s); s.Change(d => { d.Movements.Add(new Movement { Id = 1, AccountId = 1, Cents = 10000, Day = "2026-01-01" }); d.Movements.Add(new Movement { Id = 2, Type = "in", Cents = 300, Day = "2026-01-01" }); }); })) {
                // Answering No leaves the movement valid. Both confirmation prompts land in Said
                // before the "already voided" message at index 2.
                Ui.Select(ui.History, 0); ui.Press("Hareketi iptal et", ui.No());
                Assert.Equal(new[] { "Geçerli" }, Ui.Column(ui.History, "Durum"));
                ui.Press("Hareketi iptal et", ui.Yes()); ui.Press("Hareketi iptal et", ui.Ok());
                Assert.Equal("Hareket zaten iptal edilmiş.", ui.Said[2]);
                Assert.Equal(new[] { "İptal" }, Ui.Column(ui.History, "Durum"));
                // The voided 100,00 ₺ debt no longer counts, so Ayşe's balance is zero.
                Assert.Equal("Ayşe · 0,00 ₺", ui.Label("Ayşe"));
                // The 3,00 ₺ cash-in has no account and appears only in the cash grid on tab 1.
                Ui.Select(ui.Cash, 0); ui.Press(ui.Page(1), "Hareketi iptal et", ui.Yes());
                Assert.Equal(new[] { "İptal" }, Ui.Column(ui.Cash, "Durum"));
                Assert.Equal("Kasa · + 0,00 ₺ / − 0,00 ₺ / Net 0,00 ₺", ui.Page(1).Text);
                Assert.True(new Store(ui.Folder).Data.Movements.All(m => m.Voided));
            }
        }
        [Fact] public void CashBookKeepsItsOwnTotals() {
            using (var ui = new Ui(s => { Customer(s); s.Change(d => d.Movements.Add(new Movement { Id = 1, AccountId = 1, Cents = 10000, Day = "2026-01-01" })); })) {
                ui.Press(ui.Page(1), "+ Nakit girişi", Ui.Save(Amount, "500")); ui.Press(ui.Page(1), "− Nakit çıkışı", Ui.Save(Amount, "200"));
                Assert.Equal("Kasa · + 500,00 ₺ / − 200,00 ₺ / Net 300,00 ₺", ui.Page(1).Text);
                Assert.Equal(new[] { "Nakit çıkışı", "Nakit girişi" }, Ui.Column(ui.Cash, "Tür"));
                Assert.Equal(new[] { "1 debt", "0 in", "0 out" }, new Store(ui.Folder).Data.Movements.Select(m => m.AccountId + " " + m.Type));
                // The customer Net total stays at the 100,00 ₺ debt, because cash in and out do
                // not touch it.
                Assert.Equal("Net: 100,00 ₺", ui.Label("Net:"));
            }
        }
    }
}
