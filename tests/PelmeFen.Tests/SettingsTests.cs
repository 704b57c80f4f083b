/*
 * Checks the settings tab. The usage-count box follows a marker file in the data folder. The app
 * password can be created, used to lock the window, changed and removed, and failed tries are
 * recorded in a file.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;
namespace PelmeFen.Tests {
    public class SettingsTests {
        static CheckBox Usage(Ui ui) { return Ui.Find<CheckBox>(ui.Page(2), c => c.Text == "Anonim açık uygulama sayımına katıl"); }
        [Fact] public void UsageChoiceIsKeptAcrossStarts() {
            using (var ui = new Ui()) {
                string marker = Path.Combine(ui.Folder, "usage-disabled");
                Assert.False(Usage(ui).Checked);
                // Ticking the box deletes the marker that Ui writes at start, and unticking writes
                // it back. Each reopen reads the choice from that marker.
                Usage(ui).Checked = true; Assert.False(File.Exists(marker));
                ui.Open(false); Assert.True(Usage(ui).Checked);
                Usage(ui).Checked = false; Assert.True(File.Exists(marker));
                ui.Open(); Assert.False(Usage(ui).Checked);
            }
        }
        [Fact] public void AppPasswordIsCreatedCheckedAndRemoved() {
            using (var ui = new Ui()) {
                var gate = new PasswordGate(ui.Folder); string attempts = Path.Combine(ui.Folder, "lock-attempts.dat");
                ui.Press("Şimdi kilitle", ui.Ok());
                // A 5-character password and a mismatched pair are refused before a matching
                // 8-character pair is saved.
                ui.Press("Şifre oluştur / değiştir", Ui.Password("kisa1", "kisa1"), ui.Ok(), Ui.Password("gizli123", "gizli124"), ui.Ok(), Ui.Password("gizli123", "gizli123"), ui.Ok());
                Assert.True(gate.Enabled);
                ui.Press("Şifre oluştur / değiştir", Ui.Password("yanlis99"), ui.Ok());
                string[] bits = File.ReadAllText(attempts).Split('|');
                // One failed try is stored as a count of 1 and a UTC tick value later than now.
                Assert.Equal("1", bits[0]); Assert.True(long.Parse(bits[1]) > DateTime.UtcNow.Ticks);
                // Locking hides the main form. After a 1.1 s wait, the right password shows it
                // again and removes the attempts file.
                ui.Press("Şimdi kilitle", f => { Assert.False(ui.Form.Visible); Thread.Sleep(1100); Ui.Password("gizli123")(f); });
                Assert.True(ui.Form.Visible); Assert.False(File.Exists(attempts));
                ui.Press("Şifre oluştur / değiştir", Ui.Password("gizli123"), Ui.Password("yeni4567", "yeni4567"), ui.Ok());
                Assert.True(gate.Verify("yeni4567"));
                ui.Press("Şifreyi kaldır", Ui.Password("yeni4567"), ui.Ok());
                Assert.False(gate.Enabled);
                // Messages starting with "Şifre kaydedildi." are dropped so the order of the rest
                // can be checked exactly.
                Assert.Equal(new[] { "Önce şifre oluşturun.", "Şifre en az 6 karakter olmalı; iki alan aynı olmalı.", "Şifre en az 6 karakter olmalı; iki alan aynı olmalı.", "Mevcut şifre yanlış.", "Şifre koruması kaldırıldı." }, Array.FindAll(ui.Said.ToArray(), s => !s.StartsWith("Şifre kaydedildi.")));
            }
        }
    }
}
