/*
 * Keeps the ledger in defter.json inside a folder, with its images in an images subfolder. Changes
 * are meant to go through Change, which takes a snapshot, runs the edit and saves, then puts the
 * snapshot back if either step throws. Save validates the ledger and replaces the file in one step
 * through a temporary copy. Images are downscaled and re-encoded as JPEG under random names.
 * Export embeds them as base64 in a Backup, and Restore writes them back under fresh names before
 * swapping in the restored ledger through Change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Text;
using System.Web.Script.Serialization;
namespace PelmeFen {
    public class Store {
        readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = 67108864, RecursionLimit = 100 };
        public readonly string Folder; public readonly string FilePath; public bool ReadOnly;
        public Ledger Data = new Ledger();
        /// <summary>
        /// A file that exists but fails Validate makes the constructor throw, so Data is never left
        /// holding an unchecked ledger.
        /// </summary>
        public Store(string folder) { Folder = folder; Directory.CreateDirectory(folder); Directory.CreateDirectory(Path.Combine(folder, "images")); FilePath = Path.Combine(folder, "defter.json"); if (File.Exists(FilePath)) { var loaded = json.Deserialize<Ledger>(File.ReadAllText(FilePath, Encoding.UTF8)); Rules.Validate(loaded); Data = loaded; } }
        public string ImagePath(string name) { if (!Rules.ValidImageName(name)) throw new Exception("Geçersiz görsel."); return Path.Combine(Folder, "images", name); }
        /// <summary>
        /// The bytes are flushed to disk in the .tmp file first. File.Replace then swaps it in and
        /// keeps the old file as .previous, and the first save uses Move. The finally block removes
        /// a leftover .tmp if writing or swapping fails.
        /// </summary>
        public void Save() { if (ReadOnly) throw new Exception("Kayıt salt okunur."); Rules.Validate(Data); string temp = FilePath + ".tmp"; byte[] bytes = Encoding.UTF8.GetBytes(json.Serialize(Data)); if (bytes.Length > 67108864) throw new Exception("Defter dosyası sınırı aşıldı."); try { using (FileStream stream = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None)) { stream.Write(bytes, 0, bytes.Length); stream.Flush(true); } if (File.Exists(FilePath)) File.Replace(temp, FilePath, FilePath + ".previous", true); else File.Move(temp, FilePath); } finally { if (File.Exists(temp)) File.Delete(temp); } }
        /// <summary>
        /// The snapshot is a deep copy made by a JSON round trip. On failure Data becomes that
        /// copy, a new object graph rather than the original instances.
        /// </summary>
        public void Change(Action<Ledger> action) { Ledger snapshot = json.Deserialize<Ledger>(json.Serialize(Data)); try { action(Data); Save(); } catch { Data = snapshot; throw; } }
        /// <summary>
        /// The new id is the largest id plus one, so deleting the highest account lets its id be
        /// handed out again. The checked block makes overflow throw.
        /// </summary>
        public long NextAccount() { return Data.Accounts.Count == 0 ? 1 : checked(Data.Accounts.Max(a => a.Id) + 1); }
        public long NextMovement() { return Data.Movements.Count == 0 ? 1 : checked(Data.Movements.Max(m => m.Id) + 1); }
        public string ImportImage(string source) {
            if (new FileInfo(source).Length > 25165824) throw new Exception("Görsel en fazla 24 MB olabilir.");
            using (Image original = Image.FromFile(source)) {
                int w = original.Width, h = original.Height;
                if (w <= 0 || h <= 0 || (long)w * h > 60000000) throw new Exception("Görsel boyutu çok büyük.");
                // The longer side is capped at 1600 pixels, so a 4000x3000 image gives a scale of
                // 0.4 and becomes 1600x1200. Smaller images keep a scale of 1.
                double scale = Math.Min(1.0, 1600.0 / Math.Max(w, h));
                using (Bitmap resized = new Bitmap(Math.Max(1, (int)(w * scale)), Math.Max(1, (int)(h * scale)))) {
                    using (Graphics g = Graphics.FromImage(resized)) {
                        // The canvas is cleared to white so transparent areas come out white in
                        // the JPEG.
                        g.Clear(Color.White); g.InterpolationMode = InterpolationMode.HighQualityBicubic; g.DrawImage(original, 0, 0, resized.Width, resized.Height);
                    }
                    string name = Guid.NewGuid().ToString("N") + ".jpg"; resized.Save(ImagePath(name), ImageFormat.Jpeg);
                    // Output over 2 MB is deleted before the exception, so no file is left that
                    // nothing refers to.
                    if (new FileInfo(ImagePath(name)).Length > 2097152) { File.Delete(ImagePath(name)); throw new Exception("Hazırlanan görsel 2 MB sınırını aşıyor."); }
                    return name;
                }
            }
        }
        /// <summary>
        /// Each distinct image is read once. A single image may be at most 2 MB and all images
        /// together at most 32 MB, and the whole JSON is capped at 64 MB before anything is
        /// written.
        /// </summary>
        public void Export(string destination) { Backup backup = new Backup { Data = Data }; long imageBytes = 0; foreach (string name in Data.Movements.SelectMany(m => m.Images).Distinct()) { byte[] bytes = File.ReadAllBytes(ImagePath(name)); imageBytes += bytes.Length; if (bytes.Length > 2097152 || imageBytes > 33554432) throw new Exception("Yedek görselleri 32 MB sınırını aşıyor."); backup.Images[name] = Convert.ToBase64String(bytes); } string serialized = json.Serialize(backup); if (Encoding.UTF8.GetByteCount(serialized) > 67108864) throw new Exception("Yedek çok büyük."); File.WriteAllText(destination, serialized, Encoding.UTF8); }
        public void Restore(string path) {
            if (new FileInfo(path).Length > 67108864) throw new Exception("Yedek 64 MB sınırını aşıyor.");
            // The ledger is validated before any image is written, so a bad backup leaves nothing
            // on disk.
            Backup backup = json.Deserialize<Backup>(File.ReadAllText(path, Encoding.UTF8)); if (backup == null || backup.Images == null) throw new Exception("Yedek geçersiz."); Rules.Validate(backup.Data); var created = new List<string>(); var names = new Dictionary<string, string>(); long imageBytes = 0;
            // If any step fails, the catch deletes every image file this restore created.
            try {
                foreach (string old in backup.Data.Movements.SelectMany(m => m.Images).Distinct()) {
                    // 2,800,000 base64 characters is just above the 2,796,203 needed for 2,097,152
                    // bytes, so text that decodes to over 2 MB is cheaply rejected. Fresh names
                    // keep restored images from overwriting existing files.
                    string b64; if (!backup.Images.TryGetValue(old, out b64) || b64 == null || b64.Length > 2800000) throw new Exception("Yedekte eksik görsel var."); byte[] bytes = Convert.FromBase64String(b64); imageBytes += bytes.Length; if (bytes.Length > 2097152 || imageBytes > 33554432) throw new Exception("Görsel sınırı aşıldı."); using (MemoryStream stream = new MemoryStream(bytes)) using (Image image = Image.FromStream(stream)) if (image.Width > 3200 || image.Height > 3200) throw new Exception("Görsel boyutu geçersiz."); string next = Guid.NewGuid().ToString("N") + ".jpg"; created.Add(next); File.WriteAllBytes(ImagePath(next), bytes); names[old] = next;
                }
                // The lookup cannot miss, because every referenced name was added to names in the
                // loop above.
                foreach (var m in backup.Data.Movements) m.Images = m.Images.Select(n => names[n]).ToList();
                // Change saves the restored ledger; if saving fails, the snapshot is put back and
                // the catch removes the new images.
                Change(d => Data = backup.Data);
            } catch { foreach (string name in created) if (File.Exists(ImagePath(name))) File.Delete(ImagePath(name)); throw; }
        }
    }
}
