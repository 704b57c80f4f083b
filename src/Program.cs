/*
 * Keeps one copy of the app running and puts an optional password lock in front of the main
 * window. Main takes a named mutex, builds the data folder under local application data, and opens
 * MainForm only if PasswordGate.Require lets it through. Any startup exception ends in an error
 * box instead of the form. PasswordGate stores a salted PBKDF2 hash, protected for the current
 * Windows user, in app-lock.dat. It keeps a failure count and lockout time in lock-attempts.dat,
 * which every verify path reads and resets.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
namespace PelmeFen{public static class Program{[STAThread]public static void Main(){Application.EnableVisualStyles();Application.SetCompatibleTextRenderingDefault(false);bool createdNew;using(new Mutex(true,@"Local\PelmeFenWindows",out createdNew)){if(!createdNew){MessageBox.Show("PelmeFen zaten açık.");return;}try{string dir=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"AlvaTra","PelmeFen");Store store=new Store(dir);PasswordGate gate=new PasswordGate(dir);if(gate.Require(null))Application.Run(new MainForm(store));}catch(Exception ex){MessageBox.Show("Defter açılamadı. Mevcut dosyalar değiştirilmedi.\n"+ex.Message,"PelmeFen",MessageBoxButtons.OK,MessageBoxIcon.Error);}}}}
/// <summary>
/// The lock is on exactly when app-lock.dat exists, so deleting that file disables it.
/// </summary>
public sealed class PasswordGate{readonly string path,attemptPath;public PasswordGate(string folder){path=Path.Combine(folder,"app-lock.dat");attemptPath=Path.Combine(folder,"lock-attempts.dat");}
public bool Enabled{get{return File.Exists(path);}}
/// <summary>
/// PBKDF2 with SHA-256 and 210000 iterations gives a 32-byte key. Set and Verify must keep these
/// parameters identical or stored hashes stop matching.
/// </summary>
static byte[] Derive(string password,byte[] salt){using(var derive=new Rfc2898DeriveBytes(password,salt,210000,HashAlgorithmName.SHA256))return derive.GetBytes(32);}
public void Set(string previous,string next){if(Enabled&&!Verify(previous))throw new Exception("Mevcut şifre yanlış.");if(next==null||next.Length<6||next.Length>64)throw new Exception("Şifre 6–64 karakter olmalı.");
// The payload is 24 salt bytes then 32 hash bytes, 56 in all. It is written to a .tmp file first,
// then swapped in with Replace or Move, so a failed write leaves the old record in place.
byte[] salt=new byte[24];using(var rng=RandomNumberGenerator.Create())rng.GetBytes(salt);byte[] hash=Derive(next,salt);byte[] payload=new byte[56];Buffer.BlockCopy(salt,0,payload,0,24);Buffer.BlockCopy(hash,0,payload,24,32);byte[] protectedPayload=ProtectedData.Protect(payload,null,DataProtectionScope.CurrentUser);string tmp=path+".tmp";File.WriteAllBytes(tmp,protectedPayload);if(File.Exists(path))File.Replace(tmp,path,null);else File.Move(tmp,path);Array.Clear(payload,0,payload.Length);Array.Clear(hash,0,hash.Length);Reset();}
void Reset(){if(File.Exists(attemptPath))File.Delete(attemptPath);}
/// <summary>
/// The attempts file holds "fails|ticks". If it has the wrong number of fields or the values don't
/// parse, both stay 0 and no lockout applies.
/// </summary>
public bool Verify(string password){if(!Enabled)return true;int fails=0;long lockUntil=0;if(File.Exists(attemptPath)){var bits=File.ReadAllText(attemptPath).Split('|');if(bits.Length==2){int.TryParse(bits[0],out fails);long.TryParse(bits[1],out lockUntil);}}
// The loop ORs every byte difference instead of returning early, so the comparison takes the same
// time wherever a mismatch occurs.
if(DateTime.UtcNow.Ticks<lockUntil)throw new Exception("Çok sayıda deneme. Biraz bekleyip yeniden deneyin.");byte[] plain=ProtectedData.Unprotect(File.ReadAllBytes(path),null,DataProtectionScope.CurrentUser);if(plain.Length!=56)throw new Exception("Şifre kaydı okunamadı.");byte[] salt=new byte[24];Buffer.BlockCopy(plain,0,salt,0,24);byte[] candidate=Derive(password??"",salt);int diff=0;for(int i=0;i<32;i++)diff|=candidate[i]^plain[i+24];Array.Clear(candidate,0,candidate.Length);Array.Clear(plain,0,plain.Length);if(diff==0){Reset();return true;}
// Each failure locks further tries for min(30, fails) seconds. The third miss waits 3 seconds, and
// every miss from the thirtieth on waits 30.
fails=Math.Min(fails+1,30);File.WriteAllText(attemptPath,fails+"|"+DateTime.UtcNow.AddSeconds(Math.Min(30,fails)).Ticks);return false;}
public void Remove(string password){if(!Verify(password))throw new Exception("Şifre yanlış.");if(Enabled)File.Delete(path);Reset();}
/// <summary>
/// Returns null on cancel. In repeat mode, OK is refused until the text is 6+ characters and both
/// boxes match.
/// </summary>
static string Prompt(IWin32Window owner,string title,bool repeat){using(var f=new Form{Text=title,Width=430,Height=repeat?290:240,StartPosition=FormStartPosition.CenterParent,FormBorderStyle=FormBorderStyle.FixedDialog,MaximizeBox=false,MinimizeBox=false,Font=new Font("Segoe UI",10)}){var p=new FlowLayoutPanel{Dock=DockStyle.Fill,Padding=new Padding(20),FlowDirection=FlowDirection.TopDown,WrapContents=false};f.Controls.Add(p);p.Controls.Add(new Label{Text=repeat?"Yeni şifre · en az 6 karakter":"Uygulama şifresi",AutoSize=true});var password=new TextBox{Width=360,UseSystemPasswordChar=true,MaxLength=64};p.Controls.Add(password);TextBox again=null;if(repeat){p.Controls.Add(new Label{Text="Yeni şifreyi tekrar yazın",AutoSize=true});again=new TextBox{Width=360,UseSystemPasswordChar=true,MaxLength=64};p.Controls.Add(again);}var ok=new Button{Text=repeat?"Şifreyi kaydet":"Kilidi aç",Width=160,Height=36};p.Controls.Add(ok);ok.Click+=(s,e)=>{if(repeat&&(password.Text.Length<6||password.Text!=again.Text)){MessageBox.Show(f,"Şifre en az 6 karakter olmalı; iki alan aynı olmalı.");return;}f.DialogResult=DialogResult.OK;};f.AcceptButton=ok;var result=f.ShowDialog(owner);string val=result==DialogResult.OK?password.Text:null;password.Clear();if(again!=null)again.Clear();return val;}}
/// <summary>
/// Wrong passwords and lockout exceptions keep the loop going; only cancel returns false.
/// </summary>
public bool Require(IWin32Window owner){while(Enabled){string password=Prompt(owner,"PelmeFen kilitli",false);if(password==null)return false;try{if(Verify(password))return true;MessageBox.Show(owner,"Şifre yanlış.");}catch(Exception ex){MessageBox.Show(owner,ex.Message);}}return true;}
/// <summary>
/// Without a lock, current stays empty, and Set skips the old-password check because Enabled is
/// false.
/// </summary>
public void ChangeFromUi(IWin32Window owner){string current="";if(Enabled){current=Prompt(owner,"Mevcut şifrenizi doğrulayın",false);if(current==null)return;if(!Verify(current))throw new Exception("Mevcut şifre yanlış.");}
string next=Prompt(owner,"Uygulama şifresi oluştur / değiştir",true);if(next==null)return;Set(current,next);MessageBox.Show(owner,"Şifre kaydedildi. Unutmayın; otomatik şifre kurtarma yoktur. JSON yedekleri ayrıca güvenli saklanmalıdır.");}
public void RemoveFromUi(IWin32Window owner){if(!Enabled){MessageBox.Show(owner,"Şifre koruması zaten kapalı.");return;}string current=Prompt(owner,"Korumayı kaldır · mevcut şifre",false);if(current==null)return;Remove(current);MessageBox.Show(owner,"Şifre koruması kaldırıldı.");}}}
