/*
 * Main window of a desktop ledger that keeps customer and supplier accounts, their debt and
 * payment movements, and a separate cash book, all read from and written through a Store object.
 * Every edit goes through store.Change with a lambda that mutates the data, and is followed by
 * RefreshAll, which rebinds the three grids from store.Data and restores the previously selected
 * account. Button handlers run inside Safe, so any exception thrown as a validation message
 * becomes a warning box rather than a crash. The form also sends an anonymous presence ping once a
 * minute while it is open, unless a marker file in the store folder turns this off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace PelmeFen {
    public class MainForm : Form {
        /// <summary>
        /// Fires every 60000 ms, so one presence ping per minute while the form is open.
        /// </summary>
        readonly System.Windows.Forms.Timer usageTimer = new System.Windows.Forms.Timer { Interval = 60000 };
        /// <summary>
        /// Random per-run id sent with each ping; a new one is made every time the form is
        /// constructed.
        /// </summary>
        readonly string usageId = Guid.NewGuid().ToString("N");
        /// <summary>
        /// usageBusy is 0 or 1 and is only changed through Interlocked, so a slow request blocks
        /// overlapping sends.
        /// </summary>
        bool usageEnabled = true; int usageBusy;
        readonly PasswordGate gate; readonly Store store;
        static readonly Color ink = Color.FromArgb(35,59,84), blue = Color.FromArgb(37,136,201);
        readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        /// <summary>
        /// Row cell 0 in all three grids is the record Id, because Id is the first property of
        /// every projected row type; RefreshAll, RefreshHistory and SelectedMovement read Cells[0]
        /// for this.
        /// </summary>
        readonly DataGridView accounts = Grid(), history = Grid(), cash = Grid();
        readonly ComboBox kind = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };
        readonly TextBox search = new TextBox { Width = 190 };
        readonly CheckBox archived = new CheckBox { Text="Arşivdekiler", AutoSize=true };
        readonly Label totals = new Label { AutoSize=true }, balance = new Label { AutoSize=true };
        /// <summary>
        /// The account row that is current in the accounts grid, reloaded by RefreshHistory; null
        /// when no row is current.
        /// </summary>
        Account selected;
        static DataGridView Grid() { return new DataGridView { Dock=DockStyle.Fill, ReadOnly=true, AllowUserToAddRows=false, AllowUserToDeleteRows=false, AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.Fill, SelectionMode=DataGridViewSelectionMode.FullRowSelect, MultiSelect=false, RowHeadersVisible=false, BackgroundColor=Color.White, BorderStyle=BorderStyle.None, AutoGenerateColumns=true }; }
        /// <summary>
        /// The click handler goes through Safe, so any exception thrown by a handler, including the
        /// plain validation exceptions used throughout, is shown as a message.
        /// </summary>
        Button Btn(string text, Action run) { var b=new Button{Text=text,AutoSize=true,MinimumSize=new Size(110,36),FlatStyle=FlatStyle.Flat,BackColor=Color.FromArgb(237,245,252),ForeColor=blue,Margin=new Padding(4),Cursor=Cursors.Hand}; b.FlatAppearance.BorderColor=Color.FromArgb(215,230,240); b.Click += delegate { Safe(run); }; return b; }
        void Safe(Action run) { try { run(); } catch (Exception ex) { MessageBox.Show(this, ex.Message, "İşlem tamamlanamadı", MessageBoxButtons.OK, MessageBoxIcon.Warning); } }
        FlowLayoutPanel Bar() { return new FlowLayoutPanel { Dock=DockStyle.Top, AutoSize=true, Padding=new Padding(8), WrapContents=true, BackColor=Color.White }; }
        /// <summary>
        /// Pages get indexes in call order: accounts is 0, cash is 1 and settings is 2; RefreshAll
        /// writes the cash totals into page 1 by index.
        /// </summary>
        TabPage Tab(string name) { var p=new TabPage(name){Padding=new Padding(12),BackColor=Color.FromArgb(250,252,254)}; tabs.TabPages.Add(p); return p; }
        public MainForm(Store s) {
            // Sharing is on unless a file named usage-disabled exists in the store folder; the
            // settings checkbox creates or deletes that file.
            store=s; gate=new PasswordGate(store.Folder); usageEnabled=!File.Exists(Path.Combine(store.Folder,"usage-disabled"));
            usageTimer.Tick += delegate { SendUsage(); };
            Shown += delegate { usageTimer.Start(); SendUsage(); };
            FormClosed += delegate { usageTimer.Dispose(); };
            Text="PelmeFen · Windows 0.1.2"; Size=new Size(1100,780); MinimumSize=new Size(820,620);
            StartPosition=FormStartPosition.CenterScreen; Font=new Font("Segoe UI",10); ForeColor=ink; AutoScaleMode=AutoScaleMode.Dpi;
            // A missing or unreadable embedded icon is ignored and the default icon stays.
            try { using (Stream icon=typeof(MainForm).Assembly.GetManifestResourceStream("valvitor.ico")) { if (icon!=null) Icon=new Icon(icon); } } catch {}
            // The Fill control is added before the top-docked header so the header takes its strip
            // first and the tabs fill the rest; the same order, Fill content first and Top bar
            // second, is used on every page below.
            Controls.Add(tabs);
            var header=new Label{ Text="PelmeFen     Hesabınız net, içiniz rahat.", Dock=DockStyle.Top, Height=62, Font=new Font("Segoe UI",18,FontStyle.Bold), Padding=new Padding(18,15,0,0), BackColor=Color.White, ForeColor=blue};
            Controls.Add(header);
            var accountsPage=Tab("Müşteriler / Tedarikçiler");
            var split=new SplitContainer { Dock=DockStyle.Fill, Orientation=Orientation.Horizontal, SplitterDistance=230 };
            split.Panel1.Controls.Add(accounts); split.Panel2.Controls.Add(history);
            var toolbar=Bar();
            toolbar.Controls.Add(balance); toolbar.Controls.Add(Btn("+ Borç",()=>AddMovement("debt")));
            toolbar.Controls.Add(Btn("Tahsilat / ödeme",()=>AddMovement("payment"))); toolbar.Controls.Add(Btn("Bilgileri düzenle",()=>EditAccount(true)));
            toolbar.Controls.Add(Btn("Arşivle / geri getir",Archive)); toolbar.Controls.Add(Btn("Hesabı sil",Delete));
            toolbar.Controls.Add(Btn("Hareketi iptal et",()=>Void(history))); toolbar.Controls.Add(Btn("Görselleri aç",()=>ViewImages(history)));
            split.Panel2.Controls.Add(toolbar); accountsPage.Controls.Add(split);
            var filters=Bar();
            kind.Items.AddRange(new object[]{"Müşteriler","Tedarikçiler"}); kind.SelectedIndex=0;
            filters.Controls.Add(kind); filters.Controls.Add(new Label{Text="Ad / telefon",AutoSize=true,Padding=new Padding(0,8,0,0)});
            filters.Controls.Add(search); filters.Controls.Add(archived); filters.Controls.Add(Btn("+ Müşteri / tedarikçi",()=>EditAccount(false)));
            filters.Controls.Add(totals); accountsPage.Controls.Add(filters);
            // Every filter change rebuilds all grids, so the list, the totals and the history stay
            // consistent with each other.
            kind.SelectedIndexChanged += delegate { RefreshAll(); }; search.TextChanged += delegate { RefreshAll(); }; archived.CheckedChanged += delegate { RefreshAll(); };
            accounts.SelectionChanged += delegate { RefreshHistory(); };
            var cashPage=Tab("Kasa"); cashPage.Controls.Add(cash); var cashBar=Bar();
            cashBar.Controls.Add(Btn("+ Nakit girişi",()=>AddMovement("in"))); cashBar.Controls.Add(Btn("− Nakit çıkışı",()=>AddMovement("out")));
            cashBar.Controls.Add(Btn("Hareketi iptal et",()=>Void(cash))); cashBar.Controls.Add(Btn("Görselleri aç",()=>ViewImages(cash)));
            cashPage.Controls.Add(cashBar);
            var settingsPage=Tab("Ayarlar ve yedek"); var panel=Bar();
            var usage=new CheckBox{Text="Anonim açık uygulama sayımına katıl",AutoSize=true,Checked=usageEnabled};
            // Saves the choice as the marker file at once, so it still holds at the next start; a
            // file error goes through Safe and is shown as a message.
            usage.CheckedChanged += delegate { Safe(delegate { usageEnabled=usage.Checked; var marker=Path.Combine(store.Folder,"usage-disabled"); if(usageEnabled){ if(File.Exists(marker)) File.Delete(marker);} else File.WriteAllText(marker,"disabled"); }); };
            panel.Controls.Add(usage);
            panel.Controls.Add(new Label{Text="Sayım rastgele oturum kimliğiyle yapılır; hesaplar ve görseller gönderilmez. İnternetsiz çalışmaya devam eder.",AutoSize=true,MaximumSize=new Size(720,0)});
            panel.FlowDirection=FlowDirection.TopDown;
            // Lock hides the window and asks for the password again; on success the window comes
            // back, otherwise the form closes.
            panel.Controls.Add(Btn("Şifre oluştur / değiştir",()=>gate.ChangeFromUi(this))); panel.Controls.Add(Btn("Şifreyi kaldır",()=>gate.RemoveFromUi(this))); panel.Controls.Add(Btn("Şimdi kilitle",()=>{ if(!gate.Enabled){ MessageBox.Show(this,"Önce şifre oluşturun."); return; } Hide(); if(gate.Require(null)) Show(); else Close(); }));
            panel.Controls.Add(new Label{ Text="Şifre açılışta ve Şimdi kilitle seçeneğinde istenir. Veritabanı ve JSON yedekleri bu şifreyle şifrelenmez. Şifre kurtarma yoktur.", AutoSize=true, MaximumSize=new Size(720,0) });
            panel.Controls.Add(Btn("JSON yedek al",Export)); panel.Controls.Add(Btn("Yedekten geri yükle",Restore)); panel.Controls.Add(Btn("CSV dışa aktar",Csv));
            panel.Controls.Add(Btn("Kayıt klasörünü aç",delegate{ Process.Start(store.Folder); }));
            panel.Controls.Add(Btn("Web sitemiz",delegate{ Process.Start("https://www.ledger-vendor.example/"); }));
            panel.Controls.Add(new Label{AutoSize=true,MaximumSize=new Size(720,0),Text="Windows için ilk geliştirme sürümü · Ücretsiz\n\nKayıtlar bu bilgisayarda saklanır. Android ile otomatik eşitleme ve Android yedeğini içe aktarma bu sürümde bulunmaz. Telefon rehberi yerine müşteri bilgileri elle girilir.\n\nJSON yedeğine görseller dahildir. Yedek dosyaları şifrelenmez. Düzenli yedek alın. Nakit defteri müşteri hareketlerinden ayrı tutulur; çifte toplama yapılmaz.\n\nGirilen bilgilerin doğruluğu, verilerin hukuka uygun kullanımı ve yedekleme kullanıcının sorumluluğundadır. Valvitor İletişim, mevzuatın izin verdiği ölçüde veri kaybı, hatalı kayıt ve maddi kayıplardan sorumlu tutulamaz. Kanunen sınırlandırılamayan sorumluluklar saklıdır. Resmî muhasebe uygulaması değildir.\n\n© 2026 Valvitor İletişim. Özgün yazılım, tasarım ve marka hakları saklıdır." });
            settingsPage.Controls.Add(panel); RefreshAll();
        }
        void SendUsage() {
            // Skips when disabled, and the atomic exchange to 1 makes a second call return while a
            // request is still in flight.
            if (!usageEnabled || Interlocked.Exchange(ref usageBusy,1)!=0) return;
            // Runs on a pool thread so the UI never waits on the network; 3-second timeouts cap
            // the wait.
            ThreadPool.QueueUserWorkItem(delegate {
                try {
                    var r=(HttpWebRequest)WebRequest.Create("https://www.ledger-vendor.example/api/support-metrics");
                    r.Method="POST"; r.ContentType="application/json"; r.Timeout=3000; r.ReadWriteTimeout=3000;
                    // The body holds only fixed event fields and the random session id.
                    var bytes=Encoding.UTF8.GetBytes("{\"event\":\"presence\",\"kind\":\"veresiye-windows\",\"id\":\""+usageId+"\"}");
                    r.ContentLength=bytes.Length;
                    using (var s=r.GetRequestStream()) s.Write(bytes,0,bytes.Length);
                    // The response is only opened and closed; errors are swallowed, and finally
                    // resets the busy flag so the next tick can send.
                    using (r.GetResponse()) { }
                } catch {} finally { Interlocked.Exchange(ref usageBusy,0); }
            });
        }
        /// <summary>
        /// Index 1 of the filter combo shows suppliers; anything else counts as customers.
        /// </summary>
        string CurrentKind { get { return kind.SelectedIndex==1 ? "supplier":"customer"; } }
        void RefreshAll() {
            // The current account id is kept before rebinding, because rebinding can move the
            // current row and RefreshHistory would then overwrite selected.
            long? keep=selected==null?(long?)null:selected.Id;
            // Lists accounts of the chosen kind and archive state whose name contains the trimmed
            // search text, ignoring case in the current culture, or whose phone contains it; an
            // empty search matches every account.
            accounts.DataSource=store.Data.Accounts.Where(a=>a.Kind==CurrentKind && a.Archived==archived.Checked && (a.Name.IndexOf(search.Text.Trim(),StringComparison.CurrentCultureIgnoreCase)>=0 || a.Phone.Contains(search.Text.Trim()))).OrderBy(a=>a.Name).Select(a=>new{a.Id,a.Name,a.Phone,Net=Rules.Money(Rules.Balance(store.Data,a.Id)),a.Note}).ToList();
            // Finds the kept id again by cell 0 and makes it current; if the account is now
            // filtered out, nothing is reselected.
            if (keep.HasValue) foreach(DataGridViewRow r in accounts.Rows) if (Convert.ToInt64(r.Cells[0].Value)==keep.Value) { r.Selected=true; accounts.CurrentCell=r.Cells[0]; break; }
            // The header net sums balances of the chosen kind over unarchived accounts only,
            // whatever the archive checkbox shows.
            totals.Text="Net: "+Rules.Money(store.Data.Accounts.Where(a=>a.Kind==CurrentKind && !a.Archived).Sum(a=>Rules.Balance(store.Data,a.Id)));
            // Account id 0 marks cash book movements.
            cash.DataSource=Rows(store.Data.Movements.Where(m=>m.AccountId==0));
            // Cash totals skip voided movements; for example 150000 cents in and 40000 cents out
            // give a net of 110000 cents, formatted by Rules.Money.
            long plus=store.Data.Movements.Where(m=>m.Type=="in"&&!m.Voided).Sum(m=>m.Cents), minus=store.Data.Movements.Where(m=>m.Type=="out"&&!m.Voided).Sum(m=>m.Cents); tabs.TabPages[1].Text="Kasa · + "+Rules.Money(plus)+" / − "+Rules.Money(minus)+" / Net "+Rules.Money(plus-minus);
            RefreshHistory();
        }
        /// <summary>
        /// Newest first by creation time, with ties broken by higher Id; Id must stay the first
        /// property for the Cells[0] lookups.
        /// </summary>
        object Rows(IEnumerable<Movement> list) { return list.OrderByDescending(m=>m.Created).ThenByDescending(m=>m.Id).Select(m=>new{m.Id,Gün=m.Day,Saat=m.Created.ToLocalTime().ToString("HH:mm"),Tür=TypeName(m.Type),Tutar=Rules.Money(m.Cents),Vade=m.Due,Not=m.Note,Görsel=m.Images.Count,Durum=m.Voided?"İptal":"Geçerli"}).ToList(); }
        void RefreshHistory() {
            // Reads the account by the Id in cell 0 of the current row; with no current row,
            // selected becomes null and history is empty.
            selected = accounts.CurrentRow==null?null:store.Data.Accounts.FirstOrDefault(a=>a.Id==Convert.ToInt64(accounts.CurrentRow.Cells[0].Value));
            history.DataSource=Rows(store.Data.Movements.Where(m=>selected!=null&&m.AccountId==selected.Id));
            balance.Text=selected==null?"Müşteri seçin":selected.Name+" · "+Rules.Money(Rules.Balance(store.Data,selected.Id));
        }
        /// <summary>
        /// Any type other than debt, payment or in is shown as a cash outflow.
        /// </summary>
        static string TypeName(string type) { return type=="debt"?"Borç":type=="payment"?"Tahsilat / ödeme":type=="in"?"Nakit girişi":"Nakit çıkışı"; }
        void EditAccount(bool edit) {
            // In edit mode the selected account is required; in add mode old stays null and a new
            // account is built.
            Account old=edit?selected:null;
            if (edit && old==null) throw new Exception("Bir hesap seçin.");
            using(var f=new Editor(edit?"Müşteri bilgileri":"Yeni müşteri / tedarikçi")) {
                var name=f.Field("İsim / işletme",old==null?"":old.Name,false); var phone=f.Field("Telefon · isteğe bağlı",old==null?"":old.Phone,false); phone.MaxLength=40;
                var note=f.Field("Adres / not · isteğe bağlı",old==null?"":old.Note,true);
                // Runs when Save is clicked; an empty trimmed name throws, and the editor then
                // stays open. New accounts take the kind of the current filter and an id from
                // store.NextAccount; existing ones are found again by id inside the change.
                f.Save=delegate{ var n=name.Text.Trim(); if(n.Length==0) throw new Exception("Müşteri adını yazın."); store.Change(d=>{ var a=old==null?new Account{Id=store.NextAccount(),Kind=CurrentKind}:d.Accounts.First(x=>x.Id==old.Id); a.Name=n;a.Phone=phone.Text.Trim();a.Note=note.Text.Trim(); if(old==null)d.Accounts.Add(a); }); };
                if (f.ShowDialog(this)==DialogResult.OK) RefreshAll();
            }
        }
        void AddMovement(string type) {
            // Cash movements always belong to account 0; debt and payment need a selected account,
            // and -1 marks that none is selected.
            bool cashMove=type=="in" || type=="out";
            long aid = cashMove?0:(selected==null?-1:selected.Id);
            if (aid<0) throw new Exception("Önce müşteri seçin.");
            // Archived accounts accept no new movements until they are unarchived.
            if (!cashMove && selected.Archived) throw new Exception("Önce hesabı arşivden geri getirin.");
            var photos=new List<string>(); bool saved=false;
            using(var f=new Editor((cashMove?"Kasa":selected.Name)+" · "+TypeName(type))) {
                var amount=f.Field("Tutar · örnek 1250,50","",false); amount.Font=new Font("Segoe UI",22,FontStyle.Bold); amount.Height=45;
                var date=new DateTimePicker{Format=DateTimePickerFormat.Short}; f.Add(new Label{Text="İşlem tarihi · saat otomatik kaydedilir",AutoSize=true}); f.Add(date);
                var note=f.Field("Açıklama / ek not","",true);
                var due=new DateTimePicker{Format=DateTimePickerFormat.Short,ShowCheckBox=true,Checked=false};
                if(type=="debt"){ f.Add(new Label{Text="Vade · isteğe bağlı",AutoSize=true}); f.Add(due); }
                // Each picked file is copied into the store right away, up to three, and only its
                // stored name is kept in photos.
                var count=new Label{Text="0 / 3 görsel",AutoSize=true}; f.Add(Btn("Galeri / dosyadan fotoğraf ekle",delegate{ if(photos.Count>=3)throw new Exception("En fazla üç görsel eklenebilir."); using(var o=new OpenFileDialog{Filter="Görseller|*.jpg;*.jpeg;*.png;*.bmp"}) if(o.ShowDialog(f)==DialogResult.OK){ photos.Add(store.ImportImage(o.FileName)); count.Text=photos.Count+" / 3 görsel"; } })); f.Add(count);
                f.Add(new Label{Text="Windows sürümünde görseller dosyadan seçilir. Kamera çekimi henüz bulunmaz.",AutoSize=true, MaximumSize=new Size(380,0)});
                // Rules.Parse turns the typed amount into whole cents and may throw, which keeps
                // the dialog open. A due date is stored only for debts with the box checked;
                // otherwise Due is empty. The photos list is copied so the movement owns its own
                // list.
                f.Save=delegate{ long cents=Rules.Parse(amount.Text); store.Change(d=>d.Movements.Add(new Movement{Id=store.NextMovement(),AccountId=aid,Type=type,Cents=cents,Day=date.Value.ToString("yyyy-MM-dd"),Due=type=="debt"&&due.Checked?due.Value.ToString("yyyy-MM-dd"):"",Note=note.Text.Trim(),Images=new List<string>(photos)})); saved=true; };
                f.ShowDialog(this);
            }
            // If the dialog closed without saving, the images already copied into the store are
            // deleted so they are not left behind; the refresh runs in both cases.
            if (!saved) foreach(var p in photos) File.Delete(store.ImagePath(p)); RefreshAll();
        }
        void Archive() {
            if(selected==null)throw new Exception("Hesap seçin.");
            long id=selected.Id;
            // Archiving needs a zero balance, while unarchiving is always allowed; the call flips
            // the flag either way.
            if(!selected.Archived && Rules.Balance(store.Data,id)!=0)throw new Exception("Arşivlemek için hesap bakiyesi sıfır olmalı.");
            store.Change(d=>{var a=d.Accounts.First(x=>x.Id==id);a.Archived=!a.Archived;}); RefreshAll();
        }
        void Delete() {
            if(selected==null)throw new Exception("Hesap seçin."); long id=selected.Id;
            // Only a zero-balance account can be deleted; after confirmation, its movements and
            // then the account itself are removed.
            if(Rules.Balance(store.Data,id)!=0)throw new Exception("Silmeden önce hesabı kapatın.");
            if(MessageBox.Show(this,"Hesap ve hareketleri kalıcı silinsin mi? Önce yedek alın. Geçmişi korumak için Arşivle kullanabilirsiniz.","Kalıcı silme",MessageBoxButtons.YesNo,MessageBoxIcon.Warning)!=DialogResult.Yes)return;
            store.Change(d=>{ d.Movements.RemoveAll(m=>m.AccountId==id); d.Accounts.RemoveAll(a=>a.Id==id);}); RefreshAll();
        }
        /// <summary>
        /// Looks up the movement by the Id in cell 0 of the grid's current row; throws when no row
        /// is current.
        /// </summary>
        Movement SelectedMovement(DataGridView grid) { if(grid.CurrentRow==null)throw new Exception("Bir hareket seçin."); long id=Convert.ToInt64(grid.CurrentRow.Cells[0].Value); return store.Data.Movements.First(m=>m.Id==id); }
        /// <summary>
        /// Voiding keeps the movement in history and only sets Voided, which the totals skip. An
        /// already voided movement, or one on an archived account, is refused.
        /// </summary>
        void Void(DataGridView grid) { var m=SelectedMovement(grid); if(m.Voided)throw new Exception("Hareket zaten iptal edilmiş."); if(m.AccountId!=0 && store.Data.Accounts.First(a=>a.Id==m.AccountId).Archived)throw new Exception("Önce hesabı arşivden geri getirin."); if(MessageBox.Show(this,"Hareket iptal edilsin mi? Geçmiş korunur; tutar bakiyeden çıkarılır.","İptal onayı",MessageBoxButtons.YesNo)!=DialogResult.Yes)return; store.Change(d=>d.Movements.First(x=>x.Id==m.Id).Voided=true); RefreshAll(); }
        void ViewImages(DataGridView grid) {
            var m=SelectedMovement(grid); if(m.Images.Count==0)throw new Exception("Bu kayıtta görsel yok.");
            using(var f=new Form{Text="İşlem görselleri",Size=new Size(800,650),StartPosition=FormStartPosition.CenterParent}) {
                var panel=new FlowLayoutPanel{Dock=DockStyle.Fill,AutoScroll=true}; f.Controls.Add(panel);
                // Each image is copied into a new Bitmap and the loaded file image is disposed
                // right away, so the file is not held open while the viewer is shown.
                foreach(var name in m.Images) using(var img=Image.FromFile(store.ImagePath(name))) panel.Controls.Add(new PictureBox{Image=new Bitmap(img),SizeMode=PictureBoxSizeMode.Zoom,Width=720,Height=420});
                // The copies are disposed after the viewer closes.
                f.ShowDialog(this); foreach(PictureBox pb in panel.Controls) pb.Image.Dispose();
            }
        }
        /// <summary>
        /// The default file name carries today's date; the export itself, images included, is done
        /// by store.Export.
        /// </summary>
        void Export() { using(var d=new SaveFileDialog{Filter="Windows JSON yedeği|*.json",FileName="PelmeFen-Windows-"+DateTime.Today.ToString("yyyy-MM-dd")+".json"}) if(d.ShowDialog(this)==DialogResult.OK){ store.Export(d.FileName); MessageBox.Show(this,"Görseller dahil yedek kaydedildi.");} }
        /// <summary>
        /// Restoring replaces the current records only after a second confirmation, then rebuilds
        /// the grids.
        /// </summary>
        void Restore() { using(var d=new OpenFileDialog{Filter="Windows JSON yedeği|*.json"}) if(d.ShowDialog(this)==DialogResult.OK && MessageBox.Show(this,"Mevcut kayıtlar bu Windows yedeği ile değiştirilecek. Güncel yedeğinizi aldınız mı? Devam edilsin mi?","Geri yükle",MessageBoxButtons.YesNo,MessageBoxIcon.Warning)==DialogResult.Yes){ store.Restore(d.FileName); RefreshAll(); } }
        /// <summary>
        /// Values starting with =, +, @ or - after optional spaces get a leading apostrophe so
        /// spreadsheet programs show them as text; every value is quoted with inner quotes doubled,
        /// for example a"b becomes "a""b".
        /// </summary>
        static string Cell(string s) { if(Regex.IsMatch(s,@"^\s*[=+@-]"))s="'"+s; return "\""+s.Replace("\"","\"\"")+"\""; }
        void Csv() {
            using(var d=new SaveFileDialog{Filter="CSV|*.csv",FileName="PelmeFen-hareketler.csv"}) if(d.ShowDialog(this)==DialogResult.OK){
                var b=new StringBuilder("Tarih;Saat;Hesap;Tür;Tutar;Vade;Not;Durum\r\n");
                // One semicolon-separated line per movement, voided ones included. Amounts use
                // Turkish formatting, so 125050 cents becomes 1250,50. Each non-cash movement
                // needs its account to exist.
                foreach(var m in store.Data.Movements){ string account=m.AccountId==0?"Kasa":store.Data.Accounts.First(a=>a.Id==m.AccountId).Name; b.AppendLine(String.Join(";",new[]{Cell(m.Day),Cell(m.Created.ToLocalTime().ToString("HH:mm")),Cell(account),Cell(TypeName(m.Type)),Cell((m.Cents/100m).ToString("0.00",System.Globalization.CultureInfo.GetCultureInfo("tr-TR"))),Cell(m.Due),Cell(m.Note),Cell(m.Voided?"İptal":"Geçerli")})); }
                // Written as UTF-8 with a byte order mark so programs that check for one read the
                // Turkish characters correctly.
                File.WriteAllText(d.FileName,b.ToString(),new UTF8Encoding(true));
            }
        }
        /// <summary>
        /// Modal input dialog with a vertical field list and Save/Cancel buttons; callers add
        /// fields, set Save, then call ShowDialog.
        /// </summary>
        sealed class Editor : Form {
            readonly TableLayoutPanel fields=new TableLayoutPanel{Dock=DockStyle.Fill,ColumnCount=1,AutoScroll=true,Padding=new Padding(18)};
            /// <summary>
            /// Must be set before the dialog is shown; Save is called on every click of the save
            /// button.
            /// </summary>
            public Action Save;
            public Editor(string title) {
                Text=title;Size=new Size(470,650);MinimumSize=new Size(420,500);StartPosition=FormStartPosition.CenterParent;Font=new Font("Segoe UI",10);BackColor=Color.FromArgb(250,252,254);
                Controls.Add(fields);
                var bar=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=55,FlowDirection=FlowDirection.RightToLeft,Padding=new Padding(6)};
                var ok=new Button{Text="Kaydet",Width=110,Height=34,BackColor=blue,ForeColor=Color.White};
                var cancel=new Button{Text="Vazgeç",Width=100,Height=34,DialogResult=DialogResult.Cancel};
                bar.Controls.Add(ok); bar.Controls.Add(cancel); Controls.Add(bar); CancelButton=cancel;
                // If Save throws, its message is shown and the dialog stays open; only a Save that
                // returns closes it with OK.
                ok.Click+=delegate{ try{Save();DialogResult=DialogResult.OK;Close();}catch(Exception e){MessageBox.Show(this,e.Message,"Bilgileri kontrol edin");} };
            }
            public void Add(Control c) { c.Margin=new Padding(0,5,0,8);c.Dock=DockStyle.Top;fields.Controls.Add(c); }
            /// <summary>
            /// Adds a caption label and a text box, limited to 2000 characters when multiline and
            /// 150 otherwise, and returns the box for the caller to read or adjust.
            /// </summary>
            public TextBox Field(string label,string value,bool multiline) { Add(new Label{Text=label,AutoSize=true}); var t=new TextBox{Text=value,Multiline=multiline,Height=multiline?70:28,MaxLength=multiline?2000:150}; Add(t); return t; }
        }
    }
}
