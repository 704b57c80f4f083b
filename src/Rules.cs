/*
 * Converts typed amounts to cents and formats them back, sums account balances, and checks a whole
 * ledger before the store loads, saves or restores it. Validate throws on the first bad record it
 * finds, so a ledger either passes completely or is rejected.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
namespace PelmeFen {
    public static class Rules {
        public const long Max = 100000000000L;
        /// <summary>
        /// Comma or dot is accepted as the decimal mark, with up to ten integer digits and two
        /// decimals, so "1250,50" becomes "1250.50" and then 125050 cents. The 1,000,000,000 cap
        /// gives at most 100,000,000,000 cents, which equals Max.
        /// </summary>
        public static long Parse(string text) {
            string clean = text.Trim().Replace(',', '.');
            decimal amount;
            if (!Regex.IsMatch(clean, @"^\d{1,10}(\.\d{1,2})?$") || !decimal.TryParse(clean, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out amount) || amount <= 0 || amount > 1000000000) throw new Exception("Tutar 0'dan büyük olmalı. Örnek: 1250,50");
            return (long)(amount * 100);
        }
        public static string Money(long value) { return (value / 100m).ToString("N2", CultureInfo.GetCultureInfo("tr-TR")) + " ₺"; }
        /// <summary>
        /// Debts add and every other type subtracts, and voided movements are skipped. For example,
        /// a debt of 5000 and a payment of 2000 give 3000.
        /// </summary>
        public static long Balance(Ledger d, long id) { return d.Movements.Where(x => x.AccountId == id && !x.Voided).Sum(x => x.Type == "debt" ? x.Cents : -x.Cents); }
        public static void Validate(Ledger d) {
            if (d == null || d.Format != "PelmeFen-Windows" || d.Version != 1 || d.Accounts == null || d.Movements == null || d.Accounts.Count > 20000 || d.Movements.Count > 100000) throw new Exception("Geçersiz veya desteklenmeyen Windows yedeği.");
            var ids = new System.Collections.Generic.HashSet<long>();
            foreach (var a in d.Accounts) {
                if (a == null || a.Id <= 0 || !ids.Add(a.Id) || string.IsNullOrWhiteSpace(a.Name) || a.Name.Length > 150 || a.Phone == null || a.Phone.Length > 40 || a.Note == null || a.Note.Length > 2000 || (a.Kind != "customer" && a.Kind != "supplier")) throw new Exception("Geçersiz müşteri kaydı.");
            }
            // Account and movement ids are checked separately, so the same number may appear once
            // in each list.
            ids.Clear();
            foreach (var m in d.Movements) {
                DateTime parsed;
                // Day must be a valid yyyy-MM-dd date, while Due may be empty. A movement carries
                // at most three images.
                if (m == null || m.Id <= 0 || !ids.Add(m.Id) || m.Cents <= 0 || m.Cents > Max || m.Note == null || m.Note.Length > 2000 || !DateTime.TryParseExact(m.Day, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed) || (!string.IsNullOrEmpty(m.Due) && !DateTime.TryParseExact(m.Due, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed)) || m.Images == null || m.Images.Count > 3) throw new Exception("Geçersiz işlem kaydı.");
                // Movements with AccountId 0 are in or out entries not tied to any account. Linked
                // movements must be debt or payment and must name an existing account.
                if ((m.AccountId != 0 && (!d.Accounts.Any(a => a.Id == m.AccountId) || (m.Type != "debt" && m.Type != "payment"))) || (m.AccountId == 0 && m.Type != "in" && m.Type != "out")) throw new Exception("Geçersiz hesap bağlantısı.");
                foreach (var img in m.Images) if (!ValidImageName(img)) throw new Exception("Geçersiz görsel adı.");
            }
        }
        /// <summary>
        /// The pattern matches the Guid "N" names the store generates and allows no path
        /// separators, so a name cannot leave the images folder.
        /// </summary>
        public static bool ValidImageName(string name) { return name != null && Regex.IsMatch(name, @"^[a-f0-9]{32}\.jpg$"); }
    }
}
