/*
 * Plain data classes for the ledger, serialized to JSON by the store. Each Movement points at an
 * Account through AccountId and holds a positive amount in cents. Ledger is the root object whose
 * Format and Version are checked on load. Backup pairs a ledger with image contents keyed by file
 * name.
 */
using System;
using System.Collections.Generic;
namespace PelmeFen
{
    public class Account { public long Id; public string Name = ""; public string Phone = ""; public string Note = ""; public string Kind = "customer"; public bool Archived; }
    public class Movement
    {
        /// <summary>
        /// Cents is a whole number of hundredths, so 12.50 is stored as 1250 and never as a
        /// fraction.
        /// </summary>
        public long Id; public long AccountId; public string Type = "debt"; public long Cents;
        public string Note = ""; public string Day = ""; public string Due = ""; public DateTime Created = DateTime.Now;
        public List<string> Images = new List<string>(); public bool Voided;
    }
    public class Ledger { public string Format = "PelmeFen-Windows"; public int Version = 1; public List<Account> Accounts = new List<Account>(); public List<Movement> Movements = new List<Movement>(); }
    public class Backup { public Ledger Data; public Dictionary<string, string> Images = new Dictionary<string, string>(); }
}
