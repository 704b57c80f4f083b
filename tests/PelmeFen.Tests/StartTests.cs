/*
 * Covers start-up: a ledger with an unknown account kind is refused and left untouched, and the
 * password gate opens only for the right password.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
namespace PelmeFen.Tests {
    public class StartTests {
        [Fact] public void StoreOpensItsLedgerAndLeavesABadOneAsItWas() {
            using (var ui = new Ui(s => s.Change(d => d.Accounts.Add(new Account { Id = 1, Name = "Ayşe" })))) {
                Assert.Equal("Ayşe", ui.Store.Data.Accounts.Single().Name);
                string file = Path.Combine(ui.Folder, "defter.json");
                // Changing an account's kind to an unknown value makes Store refuse the file,
                // whose bytes stay as they were.
                File.WriteAllText(file, File.ReadAllText(file).Replace("\"customer\"", "\"friend\""));
                byte[] bad = File.ReadAllBytes(file);
                Assert.Equal("Geçersiz müşteri kaydı.", Assert.Throws<Exception>(() => new Store(ui.Folder)).Message);
                Assert.Equal(bad, File.ReadAllBytes(file));
            }
        }
        [Fact] public void PasswordGateLetsOnlyTheRightPasswordThrough() {
            using (var ui = new Ui()) {
                var gate = new PasswordGate(ui.Folder);
                // With no password set, Require returns true with no dialog. A wrong password
                // shows an error and prompts again, and closing that prompt returns false.
                Assert.True(ui.With(() => gate.Require(null)));
                gate.Set(null, "gizli123");
                Assert.True(ui.With(() => gate.Require(null), Ui.Password("gizli123")));
                Assert.False(ui.With(() => gate.Require(null), Ui.Password("yanlis12"), ui.Ok(), Ui.Password()));
                Assert.Equal(new[] { "Şifre yanlış." }, ui.Said);
            }
        }
    }
}
