/*
 * Drives the real main form to check the account list and the account editor. Each test seeds a
 * ledger, then presses buttons and answers dialogs through the Ui helper. It reads back both the
 * grid and a fresh Store opened from the same folder, so saved data is checked as well as the
 * screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
namespace PelmeFen.Tests {
    public class AccountTests {
        const string Name = "İsim / işletme";
        /// <summary>
        /// Seeds one account and, for a positive debt, one movement that reuses the account id as
        /// its own id. The movement keeps its default Type, which the expected balances count as a
        /// debt. A voided movement still exists but adds nothing to the balance.
        /// </summary>
        static void Add(Ledger d, long id, string name, long debt, bool voided = false) { d.Accounts.Add(new Account { Id = id, Name = name }); if (debt > 0) d.Movements.Add(new Movement { Id = id, AccountId = id, Cents = debt, Day = "2026-01-01", Voided = voided }); }
        [Fact] public void ListFiltersByKindSearchAndArchive() {
            using (var ui = new Ui(s => s.Change(d => { Add(d, 1, "Veli", 10000); d.Accounts[0].Phone = "0555 111"; Add(d, 2, "Ali", 0); Add(d, 3, "Eski", 999); d.Accounts[2].Archived = true; Add(d, 4, "Toptancı", 5000); d.Accounts[3].Kind = "supplier"; d.Movements.Add(new Movement { Id = 9, AccountId = 1, Type = "payment", Cents = 2500, Day = "2026-01-02" }); }))) {
                                // The default view lists open customers sorted by name. Veli's net
                                // is 10000 − 2500 = 7500 cents, shown as 75,00 ₺.
                                Assert.Equal(new[] { "Ali", "Veli" }, Ui.Column(ui.Accounts, "Name"));
                Assert.Equal(new[] { "0,00 ₺", "75,00 ₺" }, Ui.Column(ui.Accounts, "Net"));
                // Search matches part of the phone number, and on the next line it matches the
                // name regardless of case.
                ui.Search.Text = "555"; Assert.Equal(new[] { "Veli" }, Ui.Column(ui.Accounts, "Name"));
                ui.Search.Text = "VEL"; Assert.Equal(new[] { "Veli" }, Ui.Column(ui.Accounts, "Name"));
                ui.Search.Text = ""; ui.Archived.Checked = true;
                Assert.Equal(new[] { "Eski" }, Ui.Column(ui.Accounts, "Name"));
                // The Net total stays at Veli's 75,00 ₺ while the archived list is shown, so
                // Eski's 9,99 ₺ is not added.
                Assert.Equal("Net: 75,00 ₺", ui.Label("Net:"));
                ui.Archived.Checked = false; Ui.Find<ComboBox>(ui.Page(0), c => true).SelectedIndex = 1;
                Assert.Equal(new[] { "Toptancı" }, Ui.Column(ui.Accounts, "Name"));
                Assert.Equal("Net: 50,00 ₺", ui.Label("Net:"));
            }
        }
        [Fact] public void NewAccountTakesTheFilterKindAndNeedsAName() {
            using (var ui = new Ui()) {
                // A name of only spaces is refused and the editor stays open, so the fourth reply
                // fills that same editor again.
                ui.Press("+ Müşteri / tedarikçi", Ui.Save(Name, "  "), ui.Ok(), Ui.Save(Name, "Ayşe", "Telefon · isteğe bağlı", "0532"));
                Ui.Find<ComboBox>(ui.Page(0), c => true).SelectedIndex = 1;
                ui.Press("+ Müşteri / tedarikçi", Ui.Save(Name, "Toptancı"));
                Assert.Equal(new[] { "Müşteri adını yazın." }, ui.Said);
                Assert.Equal(new[] { "Ayşe|0532|customer", "Toptancı||supplier" }, new Store(ui.Folder).Data.Accounts.Select(a => a.Name + "|" + a.Phone + "|" + a.Kind));
                Assert.Equal(new[] { "Toptancı" }, Ui.Column(ui.Accounts, "Name"));
            }
        }
        [Fact] public void EditChangesTheStoredAccountAndNeedsASelection() {
            using (var ui = new Ui(s => s.Change(d => Add(d, 1, "Ayşe", 0)))) {
                ui.Search.Text = "yok"; ui.Press("Bilgileri düzenle", ui.Ok());
                ui.Search.Text = ""; Ui.Select(ui.Accounts, 0);
                ui.Press("Bilgileri düzenle", Ui.Save(Name, "Ayşe Kaya", "Telefon · isteğe bağlı", "0532", "Adres / not · isteğe bağlı", "Çarşı 5"));
                Assert.Equal(new[] { "Bir hesap seçin." }, ui.Said);
                var a = new Store(ui.Folder).Data.Accounts.Single();
                Assert.Equal("Ayşe Kaya|0532|Çarşı 5", a.Name + "|" + a.Phone + "|" + a.Note);
            }
        }
        [Fact] public void ArchiveNeedsAZeroBalanceAndComesBack() {
            using (var ui = new Ui(s => s.Change(d => { Add(d, 1, "Borçlu", 100); Add(d, 2, "Kapalı", 0); }))) {
                                // Rows are sorted by name, so row 0 is Borçlu, which still owes
                                // 1,00 ₺ and is refused. Row 1, Kapalı, is archived with no
                                // dialog.
                                Ui.Select(ui.Accounts, 0); ui.Press("Arşivle / geri getir", ui.Ok());
                Ui.Select(ui.Accounts, 1); ui.Press("Arşivle / geri getir");
                Assert.Equal(new[] { "Arşivlemek için hesap bakiyesi sıfır olmalı." }, ui.Said);
                Assert.Equal(new[] { false, true }, new Store(ui.Folder).Data.Accounts.Select(a => a.Archived));
                Assert.Equal(new[] { "Borçlu" }, Ui.Column(ui.Accounts, "Name"));
                ui.Archived.Checked = true; Ui.Select(ui.Accounts, 0); ui.Press("Arşivle / geri getir");
                Assert.False(ui.Store.Data.Accounts[1].Archived);
            }
        }
        [Fact] public void DeleteNeedsAZeroBalanceAndRemovesTheMovements() {
            // Kapalı's only movement is voided, so its balance is zero and deletion is allowed
            // after the Yes confirmation.
            using (var ui = new Ui(s => s.Change(d => { Add(d, 1, "Borçlu", 100); Add(d, 2, "Kapalı", 100, true); }))) {
                Ui.Select(ui.Accounts, 0); ui.Press("Hesabı sil", ui.Ok());
                Ui.Select(ui.Accounts, 1); ui.Press("Hesabı sil", ui.Yes());
                Assert.Equal("Silmeden önce hesabı kapatın.", ui.Said[0]);
                var d = new Store(ui.Folder).Data;
                Assert.Equal(new[] { "Borçlu" }, d.Accounts.Select(a => a.Name));
                // Deleting Kapalı also removed its voided movement.
                Assert.Equal(new long[] { 1 }, d.Movements.Select(m => m.AccountId));
                Assert.Equal(new[] { "Borçlu" }, Ui.Column(ui.Accounts, "Name"));
            }
        }
    }
}
