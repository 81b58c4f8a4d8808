/*
 * Runs one game update in a borderless dialog. Once the form is shown, a background thread logs
 * into the FTP server through WinSCP and lists the remote files. It queues for HTTP download each
 * file whose local copy is missing or differs in size. Each finished WebClient transfer starts the
 * next one, while progress events update the labels and a progress bar counted in kilobytes. The
 * queues, byte counters and downloadCancelled flag are shared by the worker thread, the WebClient
 * callbacks and the UI thread, so control changes go through Invoke.
 */
using MetroFramework.Forms;
using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using WinSCP;
using System.Web;

namespace GameUpdater
{
	public class DownloadForm : MetroForm
	{
		public DownloadForm(string ftpSrvrIP, string ftpUsrID, string ftpPswd, string url, List<string> blacklist, Icon programIco, Form owner)
		{
			this.ftpServerIP = ftpSrvrIP;
			this.ftpUserID = ftpUsrID;
			this.ftpPassword = ftpPswd;
			this.mainUrl = url;
			this.blacklist = blacklist;
			this.owner = owner;
			this.downloadCancelled = false;
			this.InitializeComponent();
			this.FormBorderStyle = FormBorderStyle.None;
			this.FocusMe();
			if (programIco != null)
			{
				base.Icon = programIco;
			}
			this.client = new WebClient();
			this.sw = new Stopwatch();
		}

		/// <summary>
		/// downloadFiles later replaces client with a new WebClient for each file and attaches the
		/// same two handlers to it.
		/// </summary>
		private void DownloadForm_Shown(object sender, EventArgs e)
		{
			this.client.DownloadProgressChanged += this.client_DownloadProgressChanged;
			this.client.DownloadFileCompleted += this.client_DownloadFileCompleted;
			this.labelProgress.Text = "Navazuji spojení se serverem";
			try
			{
				// Listing and size checks block on the network, so they run on a separate thread;
				// if that thread cannot start, the dialog closes with DialogResult.No.
				this.downloading = new Thread(delegate()
				{
					this.downloadURLs();
				});
				this.downloading.Start();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				base.DialogResult = DialogResult.No;
				this.Close();
			}
		}

		private void downloadURLs()
		{
			var sessionOptions = new SessionOptions
			{
				Protocol = Protocol.Ftp,
				HostName = ftpServerIP,
				UserName = ftpUserID,
				Password = ftpPassword,
				TimeoutInMilliseconds = 15000
			};
			var session = new Session();
			// The WinSCP executable is unpacked from resources into the temp folder only when it
			// is not already there, and Session runs it from that path.
			if (!File.Exists(winSCPpath))
			{
				File.WriteAllBytes(winSCPpath, GameUpdater.Properties.Resources.WinSCP);
			}
			session.ExecutablePath = winSCPpath;
			session.DisableVersionCheck = true;
			try
			{
				session.Open(sessionOptions);
			}
			catch (Exception ex)
			{
				ErrorMessages.showError(ErrorType.Network, owner);
				Console.WriteLine(ex);
				Invoke((MethodInvoker)delegate
				{
					Close();
				});
				return;
			}
			var list = new List<string>();
			// Root entries are skipped if they contain "/..", start with "/." or contain any
			// blacklist entry; the remaining directories are walked by getFilesInSubfolder.
			RemoteDirectoryInfo directoryInfo = session.ListDirectory("/");
			Invoke((MethodInvoker)delegate
			{
				labelProgress.Text = "Shromažďuji soubory na serveru";
			});
			foreach (RemoteFileInfo remoteFile in directoryInfo.Files)
			{
				if (remoteFile.IsDirectory && !remoteFile.FullName.Contains("/..") && !remoteFile.FullName.StartsWith("/.") && !blacklist.Any(remoteFile.FullName.Contains))
				{
					list.AddRange(getFilesInSubfolder(session, session.ListDirectory(remoteFile.FullName)));
				}
				else
				{
					if (remoteFile.FullName.Contains("/..") || remoteFile.FullName.StartsWith("/.") || blacklist.Any(remoteFile.FullName.Contains))
					{
						continue;
					}
					list.Add(remoteFile.FullName);
					Invoke((MethodInvoker)(() => currentFileLabel.Text = remoteFile.FullName));
				}
			}
			Invoke((MethodInvoker)delegate
			{
				currentFileLabel.Text = string.Empty;
				labelProgress.Text = "Připravuji soubory ke stažení, verifikace lokálních souborů    0%";
			});
			var filesChecked = 0;
			// For example, with remote path "/data/a.txt" and localDirectory C:\Game, the target
			// is C:\Game\data\a.txt. The URL is "http:/" + mainUrl + path with any "/web/" segment
			// dropped, so it gets a proper scheme only when mainUrl begins with a slash.
			foreach (string path in list)
			{
				string[] pathParts = path.Split('/');
				var fileName = pathParts[pathParts.Length - 1];
				string urlDownload = HttpUtility.UrlPathEncode("http:/" + mainUrl + path);
				urlDownload = urlDownload.Replace("/web/", "/");
				Console.WriteLine("Download URL: " + urlDownload);
				string localPath = localDirectory + path.Replace(mainUrl, "").Replace('/', '\\');
				Console.WriteLine("Local path: " + localPath);
				if (!isInsideLocalDirectory(localPath))
				{
					continue;
				}
				Invoke((MethodInvoker)(() => currentFileLabel.Text = urlDownload.Replace("http:/" + mainUrl.Replace("/web/", "/"), "")));
				// The parent folder is the local path minus the file name, here C:\Game\data\, and
				// it is created so DownloadFileAsync can write into it.
				if (!Directory.Exists(localPath.Substring(0, localPath.Length - fileName.Length)))
				{
					Directory.CreateDirectory(localPath.Substring(0, localPath.Length - fileName.Length));
				}
				// -1 marks an unknown size. A failed lookup stops the whole scan and closes the
				// form, and no error box is shown if the user already cancelled.
				long remoteLength = -1L;
				try
				{
					remoteLength = session.GetFileInfo(path).Length;
					Console.WriteLine("File size: {0} bytes", remoteLength);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					if (!downloadCancelled)
					{
						ErrorMessages.showError(ErrorType.ServerNotResponding, owner);
					}
					Invoke((MethodInvoker)delegate
					{
						Close();
					});
					break;
				}
				filesChecked++;
				Invoke((MethodInvoker)delegate
				{
					labelProgress.Text = string.Format("Připravuji soubory ke stažení, verifikace lokálních souborů    {0:P0}", (double)filesChecked / list.Count);
				});
				// A local file with the same byte length as the remote one counts as current and
				// is not queued.
				if (File.Exists(localPath))
				{
					long localLength = new FileInfo(localPath).Length;
					if (remoteLength == localLength && remoteLength != -1L)
					{
						continue;
					}
				}
				if (totalBytesToDownload != -1L)
				{
					totalBytesToDownload += remoteLength;
				}
				// URL and local path are always enqueued together, so each URL stays paired with
				// its target when downloadFiles dequeues them.
				downloadUrls.Enqueue(urlDownload);
				downloadNames.Enqueue(localPath);
			}
			session.Close();
			// GameVersion.xml is queued after all game files, counted as a nominal 10 bytes
			// because its size is not looked up.
			string versionXmlUrl = HttpUtility.UrlPathEncode("http:/" + mainUrl + "/GameVersion.xml");
			versionXmlUrl = versionXmlUrl.Replace("/web/", "/");
			downloadUrls.Enqueue(versionXmlUrl);
			downloadNames.Enqueue(localDirectory + "\\GameVersion.xml");
			totalBytesToDownload += 10L;
			// The .ini is fetched only when no local copy exists, so an existing configuration is
			// kept; it adds a nominal 1 byte.
			if (!File.Exists(localDirectory + "\\" + MainFrame.gameName + ".ini"))
			{
				string iniUrl = HttpUtility.UrlPathEncode("http:/" + mainUrl + "/" + MainFrame.gameName + ".ini");
				iniUrl = iniUrl.Replace("/web/", "/");
				downloadUrls.Enqueue(iniUrl);
				downloadNames.Enqueue(localDirectory + "\\" + MainFrame.gameName + ".ini");
				totalBytesToDownload += 1L;
			}
			try
			{
				Invoke((MethodInvoker)delegate
				{
					labelProgress.Text = string.Format("Staženo {0} z {1}", 0, convertBytes(totalBytesToDownload, 2, true));
					// The bar counts whole kilobytes, e.g. 5,242,880 bytes gives a maximum of
					// 5120; progress events divide by 1024 the same way.
					progressBar.Maximum = (int)(totalBytesToDownload / 1024);
					labelDownloading.Text = "Stahuji aktualizaci ...";
					progressBar.Style = ProgressBarStyle.Blocks;
				});
				// The stopwatch starts just before the first transfer, so the speed shown covers
				// download time only.
				GameSystem.killGameProcess();
				sw.Start();
				downloadFiles();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
		}

		/// <summary>
		/// Starts the next queued transfer and returns at once; client_DownloadFileCompleted calls
		/// this again, so files download one after another. When the queue is empty, it fills the
		/// bar and closes the dialog.
		/// </summary>
		private void downloadFiles()
		{
			if (downloadCancelled)
			{
				return;
			}
			if (downloadUrls.Any())
			{
				client = new WebClient();
				client.DownloadProgressChanged += client_DownloadProgressChanged;
				client.DownloadFileCompleted += client_DownloadFileCompleted;
				var url = downloadUrls.Dequeue();
				string filename = downloadNames.Dequeue();
				client.DownloadFileAsync(new Uri(url), filename);
				Invoke((MethodInvoker)delegate
				{
					currentFileLabel.Text = filename.Replace(Directory.GetCurrentDirectory(), "");
				});
				return;
			}
			Invoke((MethodInvoker)delegate
			{
				progressBar.Value = progressBar.Maximum;
				labelProgress.Text = string.Format("Staženo {0} z {1}", convertBytes(totalBytesToDownload, 2, true), convertBytes(totalBytesToDownload, 2, true));
				Console.WriteLine("Download finished");
				sw.Stop();
				Thread.Sleep(3);
				client.Dispose();
				Close();
			});
		}

		/// <summary>
		/// Shows downloadedData (bytes of finished files) plus this file's bytes so far, and a
		/// speed equal to that total divided by elapsed seconds. The bar value only ever increases.
		/// </summary>
		private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			if (downloadCancelled)
			{
				return;
			}
			// Exceptions from Invoke, such as when the form's handle is already gone, are
			// swallowed so that a late progress event cannot throw.
			try
			{
				Invoke((MethodInvoker)delegate
				{
					labelProgress.Text = string.Format("Staženo {0} z {1} rychlostí {2}/s", convertBytes(downloadedData + e.BytesReceived, 2, true), convertBytes(totalBytesToDownload, 2, true), convertBytes((long)((downloadedData + e.BytesReceived) / sw.Elapsed.TotalSeconds), 2, true));
					dataDownloadedPerFile = e.BytesReceived;
					if (progressBar.Value < (int)((downloadedData + e.BytesReceived) / 1024))
					{
						progressBar.Value = (int)((downloadedData + e.BytesReceived) / 1024);
					}
				});
			}
			catch
			{
			}
		}

		/// <summary>
		/// A cancelled transfer ends the chain silently. A failed one shows a server error and
		/// closes the form. A successful one adds the file's last reported byte count to
		/// downloadedData and starts the next file.
		/// </summary>
		private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if (e.Cancelled || downloadCancelled)
			{
				return;
			}
			if (e.Error != null)
			{
				Console.WriteLine(e.Error);
				ErrorMessages.showError(ErrorType.ServerNotResponding, owner);
				Invoke((MethodInvoker)delegate
				{
					Close();
				});
				return;
			}
			downloadedData += dataDownloadedPerFile;
			downloadFiles();
		}

		/// <summary>
		/// Both paths are made absolute, and the target must start with the base folder plus a
		/// trailing backslash. With base C:\Game, C:\Game\..\x.dat resolves to C:\x.dat and
		/// C:\Game2\a lacks the separator, so both give false, as does any exception.
		/// </summary>
		private bool isInsideLocalDirectory(string filePath)
		{
			try
			{
				string baseDir = Path.GetFullPath(Path.GetFullPath(localDirectory).TrimEnd('\\') + "\\");
				string target = Path.GetFullPath(filePath);
				return target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				return false;
			}
		}

		/// <summary>
		/// Below the root, subdirectories are entered without the blacklist test, while files are
		/// still excluded by it or by "/..".
		/// </summary>
		private List<string> getFilesInSubfolder(Session session, RemoteDirectoryInfo directory)
		{
			var list = new List<string>();
			foreach (RemoteFileInfo remoteFile in directory.Files)
			{
				if (remoteFile.IsDirectory && !remoteFile.FullName.Contains("/.."))
				{
					list.AddRange(getFilesInSubfolder(session, session.ListDirectory(remoteFile.FullName)));
				}
				else
				{
					if (remoteFile.FullName.Contains("/..") || blacklist.Any(remoteFile.FullName.Contains))
					{
						continue;
					}
					list.Add(remoteFile.FullName);
					Invoke((MethodInvoker)(() => currentFileLabel.Text = remoteFile.FullName));
				}
			}
			return list;
		}

		/// <summary>
		/// Runs on every close, including the worker's own Close calls. The flag stops
		/// downloadFiles and both handlers, then the current transfer is cancelled and the worker
		/// aborted.
		/// </summary>
		private void DownloadForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			downloadCancelled = true;
			sw.Stop();
			client.CancelAsync();
			downloading.Abort();
		}

		private void DownloadForm_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				Close();
			}
		}

		/// <summary>
		/// Scales by powers of 1024 with strict bounds, e.g. 1536 with two places gives "1.50 KB"
		/// while exactly 1024 stays "1024.00 B". decimalPlaces of 0 or less uses the default number
		/// format.
		/// </summary>
		private string convertBytes(long bytesToConvert, int decimalPlaces, bool showType)
		{
			double n = bytesToConvert;
			string format = string.Empty;
			string unit = " B";
			if (n > 1024.0 && n < 1048576.0)
			{
				n /= 1024.0;
				unit = " KB";
			}
			else if (n > 1048576.0 && n < 1073741824.0)
			{
				n /= 1048576.0;
				unit = " MB";
			}
			else if (n > 1073741824.0)
			{
				n /= 1073741824.0;
				unit = " GB";
			}
			if (decimalPlaces > 0)
			{
				format = "F" + decimalPlaces;
			}
			if (showType)
			{
				return n.ToString(format) + unit;
			}
			return n.ToString(format);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.progressBar = new ProgressBar();
			this.labelDownloading = new Label();
			this.labelProgress = new Label();
			this.currentFileLabel = new Label();
			base.SuspendLayout();
			this.progressBar.Location = new Point(35, 74);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new Size(344, 30);
			this.progressBar.Style = ProgressBarStyle.Marquee;
			this.progressBar.TabIndex = 0;
			this.labelDownloading.AutoSize = true;
			this.labelDownloading.Font = new Font("Tahoma", 24f, FontStyle.Regular, GraphicsUnit.Point, 238);
			this.labelDownloading.Location = new Point(55, 24);
			this.labelDownloading.Name = "labelDownloading";
			this.labelDownloading.Size = new Size(307, 39);
			this.labelDownloading.TabIndex = 1;
			this.labelDownloading.Text = "Připravuji aktualizaci";
			this.labelProgress.Font = new Font("Segoe UI", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 238);
			this.labelProgress.ImageAlign = ContentAlignment.TopCenter;
			this.labelProgress.Location = new Point(32, 111);
			this.labelProgress.Name = "labelProgress";
			this.labelProgress.Size = new Size(347, 13);
			this.labelProgress.TabIndex = 2;
			this.labelProgress.TextAlign = ContentAlignment.TopCenter;
			this.currentFileLabel.BackColor = Color.Transparent;
			this.currentFileLabel.Font = new Font("Segoe UI", 8.25f);
			this.currentFileLabel.Location = new Point(50, 126);
			this.currentFileLabel.Name = "currentFileLabel";
			this.currentFileLabel.Size = new Size(317, 15);
			this.currentFileLabel.TabIndex = 3;
			this.currentFileLabel.TextAlign = ContentAlignment.TopCenter;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(404, 146);
			base.Controls.Add(this.currentFileLabel);
			base.Controls.Add(this.labelProgress);
			base.Controls.Add(this.labelDownloading);
			base.Controls.Add(this.progressBar);
			this.DisplayHeader = false;
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "DownloadForm";
			base.Padding = new Padding(20, 30, 20, 20);
			this.Resizable = false;
			base.StartPosition = FormStartPosition.CenterParent;
			this.Style = MetroFramework.MetroColorStyle.Green;
			this.Text = "Stahování aktualizace";
			base.FormClosing += this.DownloadForm_FormClosing;
			base.Shown += this.DownloadForm_Shown;
			base.KeyUp += this.DownloadForm_KeyUp;
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private string localDirectory = Directory.GetCurrentDirectory();

		private List<string> blacklist;

		private string ftpServerIP;

		private string ftpUserID;

		private string ftpPassword;

		private string mainUrl;

		/// <summary>
		/// FIFO queue paired with downloadNames: the n-th URL downloads to the n-th local path.
		/// </summary>
		private Queue<string> downloadUrls = new Queue<string>();

		private Queue<string> downloadNames = new Queue<string>();

		private WebClient client;

		private long totalBytesToDownload;

		private long downloadedData;

		private long dataDownloadedPerFile;

		/// <summary>
		/// Set only in FormClosing; the worker and the WebClient handlers check it to stop further
		/// work.
		/// </summary>
		private bool downloadCancelled;

		private Stopwatch sw;

		private Form owner;

		private Thread downloading;

		private string winSCPpath = Path.GetTempPath() + "\\Bloody Rain\\WinSCP.exe";

		private IContainer components;

		private ProgressBar progressBar;

		private Label labelDownloading;

		private Label labelProgress;

		private Label currentFileLabel;
	}
}
