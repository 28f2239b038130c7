/*
 * Runs an interactive shell over SSH inside a web view. An HTML page with addText, delChar and
 * changeFontSize script functions is written into the web view. On phones this happens when the
 * page first appears, and on other devices after the web view has navigated. The shell is then
 * started on a background task, and its greeting is appended with a fresh "~ $ " prompt. A hidden
 * entry field collects keystrokes: new characters are echoed with addText and deletions with
 * delChar. A newline sends the entry text to the shell, and the reply is converted to HTML and
 * appended; the channel number and oldText are shared between start-up and the TextChanged
 * handler.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;


namespace PritaRo
{
	public partial class TerminalEmulator : CustomContentPage
	{
		/// <summary>
		/// The page is injected through document.write inside a single-quoted JavaScript string, so
		/// it must hold no single quotes. addText scrolls to the bottom only when more than one
		/// character is added, so single echoed keystrokes don't scroll.
		/// </summary>
		string pageHTML = "<HTML><script>function addText(textToAdd){    var div = document.getElementById(\"divID\");    div.innerHTML = div.innerHTML + textToAdd;    if (textToAdd.length > 1)    {        window.scrollBy(0, document.body.offsetHeight+20);    }}function delChar(){    var div = document.getElementById(\"divID\");    div.innerHTML = div.innerHTML.substring(0, div.innerHTML.length-1);}function changeFontSize(newSize){    var innerDiv = document.getElementById(\"divID\");    innerDiv.style.fontSize = \"\"+newSize+\"%\";}</script><BODY bgcolor=\"black\" text=\"white\"><a href =\"#bottom\"></a><div id=divID style=\"overflow-y:auto;font-size:90%;line-height:90%\"></div><a name =\"bottom\"></a></BODY></HTML>";
		private SshHandler ssh;
		/// <summary>
		/// Set by SSHUtilityClass.StartShell; every send and read in the TextChanged handler uses
		/// it.
		/// </summary>
		private int sessionChannelNum;

		/// <summary>
		/// Text placed in the entry after a prompt ending in "):". On the next Enter, one backspace
		/// (char 8) per character is sent ahead of the entry text.
		/// </summary>
		private string oldText = "";
		/// <summary>
		/// Limits the WebViewInfo setup and the phone shell start to the first OnAppearing.
		/// </summary>
		private bool firstTimeAppearing = true;

		public TerminalEmulator(string mainUrl, int mainPort, string user, string password)
		{
			InitializeComponent();

			// After a resize, waits 500 ms and then scrolls the page to its bottom.
			webView.SizeChanged += async (sender, e) => {
				await Task.Delay(500);
				var height = ((CustomWebView)sender).Height;
				webView.Eval("window.scrollBy(0, document.body.offsetHeight+20);");

			}; 

			Title = "Terminal";

			// Only the connection details are stored here; the shell starts later through
			// SSHUtilityClass.StartShell.
			ssh = new SshHandler(15000, 15000, 15000)
			{
				sshUrl = mainUrl, sshPort = mainPort, sshUser = user, sshPassword = password
			};

			RemoveHomeButton();

			// Phones stretch the web view over the whole layout and start the shell in
			// OnAppearing; other devices wait for Navigated.
			if (DeviceUtility.DeviceFamily == DeviceFamily.Phone)
			{
				AbsoluteLayout.SetLayoutBounds(webView, new Rectangle(0, 0, 1, 1));
				AbsoluteLayout.SetLayoutFlags(webView, AbsoluteLayoutFlags.All);
			}
			else
			{
				webView.Navigated += async (sender, e) =>
				{
					BackgroundImageSource = null;
					BackgroundColor = Color.White;
					webView.BackgroundColor = Color.White;
					string myScript = "document.write('" + pageHTML + "');";

					webView.Eval(myScript);

					string commandStr = "";
					string text = "";
					bool result = true;

					var activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true);

					// Only the text before the first "~ $" is kept, encoded, and followed by a new
					// prompt. For example, "Hi\r\n~ $ " becomes "Hi\r\n<BR><BR>~ $ ".
					await Task.Run(() =>
					{
						result = SSHUtilityClass.StartShell(ssh, out sessionChannelNum);
						if (!result)
						{
							return;
						}
						ssh.ChannelReadAndPoll(sessionChannelNum, 1000);
						text = ssh.GetReceivedText(sessionChannelNum, "ansi");
						var lines = text.Split(new string[] { "~ $" }, StringSplitOptions.None);
						text = EncodeTerminalText(lines[0]) + "<BR><BR>~ $ ";
					});
					// On failure, shows the handler's error and pops the page unless
					// CheckIfAlreadyTapped returns true.
					if (!result)
					{
						activityIndicator.Hide();
						await DisplayAlert(ssh.title, ssh.error, ssh.cancel);

						if (!CheckIfAlreadyTapped())
						{
							await Navigation.PopAsync();
						}

						return;
					}
					commandStr = "addText('<BR><BR><BR><BR><BR><BR><BR><BR><BR><BR><BR><BR><BR><BR><BR><BR><BR><BR><BR><BR><BR><BR><BR><BR><BR><BR>');"; // 26 <BR>s
					webView.Eval(commandStr);
					commandStr = "addText('<font color=\"green\">- Please type </font><font color=\"red\"><b>exit</b></font><font color=\"green\"> to leave this page</font><BR>');";
					webView.Eval(commandStr);
					commandStr = "addText('- Click on the keyboard icon on the top right<BR>');";
					webView.Eval(commandStr);
					commandStr = "addText('  to show/hide the software keyboard<BR><BR>');";
					webView.Eval(commandStr);
					// Line breaks become tags only after encoding, because EncodeTerminalText
					// would escape the brackets of "<BR>".
					text = text.Replace("\r\n", "<BR>");
					text = text.Replace("\n", "<BR>");
					text = text.Replace("\r", "<BR>");
					webView.Eval("addText('" + text + "');");

					ed.Unfocus();

					activityIndicator.Hide();
					webView.HeightRequest = ScrollFrame.Height;
					webView.WidthRequest = ScrollFrame.Width;
					// The entry is shown only after the shell has started.
					ed.IsVisible = true;
				};
			}

			ToolbarItems.Add(new ToolbarItem("", ImagesUtility.GetImageFullPath("keyboard"),
				() =>
				{
					// Toggling focus shows or hides the software keyboard.
					if (ed.IsFocused)
					{
						ed.Unfocus();
					}
					else
					{
						ed.Focus();
					}
				},ToolbarItemOrder.Primary));

			// Captured flag: false means the next TextChanged comes from the code setting the
			// entry text. That event is skipped once, and the flag resets to true.
			bool toClearText = true;
			oldText = "";

			ed.TextChanged += (sender, e) =>
			{
				if (!toClearText)
				{
					toClearText = true;
					return;
				}
				// Marker used instead of "" after Enter. Its own TextChanged empties the field,
				// and the deletion branch ignores changes away from it, so no delChar runs.
				if (ed.Text == "@@Cleared@@")
				{
					ed.Text = "";
					return;
				}

				if (e.NewTextValue.Contains("\n"))
				{
					var textToSend = ed.Text;
					var textToDelete = "";
					if (oldText != "")
					{
						// For example, oldText "abc" puts three char 8 before the entry text.
						for (var i = 0; i < oldText.Length; i++)
						{
							textToDelete = textToDelete + ((char)8);
						}
						textToSend = textToDelete + textToSend;
					}
					ssh.ChannelSendString(sessionChannelNum, textToSend, "ansi");
					ssh.ChannelReadAndPoll(sessionChannelNum, 1000);
					var text = ssh.GetReceivedText(sessionChannelNum, "ansi");

					if (text != "")
					{
						if (textToDelete != "")
						{
							// The echo starts with the shell's backspaces plus the characters we
							// removed. For example, 3 backspaces echoed and a 3-character oldText
							// skip 6 characters. A shorter reply leaves no text.
							int n = 0;
							foreach (var c in text)
							{
								if (c == 8)
								{
									n++;
								}
							}
							n = n + textToDelete.Length;
							text = n < text.Length ? text.Substring(n) : "";
							text = text.TrimStart('\r','\n');
						}
						oldText = "";
						text = EncodeTerminalText(text);
						text = text.Replace("\r\n", "<BR>");
						text = text.Replace("\n", "<BR>");
						text = text.Replace("\r", "<BR>");
						// Cuts the shell's echo of the command. Newlines become lowercase "<br>"
						// to match the lowered reply. For example, entry "ls\n" gives "ls<br>",
						// and reply "ls<BR>a.txt<BR>~ $ " loses its first 6 characters, leaving
						// "a.txt<BR>~ $ ".
						var textToCompare = EncodeTerminalText(ed.Text).Replace("\n", "<br>");
						if (text.ToLower().StartsWith(textToCompare))
						{
							text = text.Substring(textToCompare.Length);
						}
						// Bold blue and bold green colour sequences become font tags, and the
						// reset sequence closes them.
						text = text.Replace("[1;34m", "<font color=blue>");
						text = text.Replace("[1;32m", "<font color=green>");
						text = text.Replace("[0m", "</font>");
						// Quotes become entities so the reply cannot end the single-quoted addText
						// argument.
						text = text.Replace("\'", "&#039"); //Single quote
						text = text.Replace("\"", "&quot"); //Double quote

						// The text after "):" is put into the entry with toClearText false, so
						// that change is neither echoed nor cleared. It is remembered in oldText
						// to be backspaced on the next send.
						if (text.Contains("):"))
						{
							//This is Password input, Do not text.
							toClearText = false;
							var textLines = text.Split(new string[] { "):" }, StringSplitOptions.None);
							ed.SetCursorToEndText = textLines[1];
							oldText = textLines[1];

							text = "<BR>" + text;
						}
						else
						{
							if (text.Length > 4 && text.Substring(4) != "<BR>")
							{
								text = "<BR>" + text;
							}
							else if (text == "~ $ ")
							{
								text = "<BR>" + text;
							}
							else
							{
								// An empty reply after echo removal still shows a new prompt.
								if (text == "")
								{
									text = "<BR>~ $ ";
								}
							}
						}
						webView.Eval("addText('" + text + "')");
					}
					else
					{
						oldText = "";
					}

					// Skipped after a "):" prompt, so the entry keeps that prompt's text.
					if (toClearText)
					{
						ed.Text = "@@Cleared@@";
					}
				}
				else
				{
					// A null OldTextValue covers the first change; growth echoes only the last
					// character of the entry.
					if (e.OldTextValue == null || e.NewTextValue.Length > e.OldTextValue.Length)
					{
						if (toClearText)
						{
							if (e.NewTextValue != "")
							{
								webView.Eval("addText('" + e.NewTextValue.Substring(e.NewTextValue.Length - 1) + "')");
							}
							toClearText = true;
						}
					}
					else if (e.NewTextValue.Length < e.OldTextValue.Length && e.OldTextValue!="@@Cleared@@")
					{
						if (toClearText)
						{
							webView.Eval("delChar()");
						}
					}
				}
			};
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			if (firstTimeAppearing)
			{
				// Passes the web view and the first-seen ScrollFrame height to the base page
				// through WebViewInfo.
				WebViewInfo = new WebViewInfoClass
				{
					webViewToShrink = webView,
					originalHeight = 0
				};

				WebViewInfo.originalHeight = (int)ScrollFrame.Height;
				if (DeviceUtility.DeviceFamily == DeviceFamily.Phone)
				{
					// Repeats the Navigated handler's start-up for phones. Here line breaks are
					// converted before the failure check, and the page ends on a black background.
					string myScript = "document.write('" + pageHTML + "');";
					webView.Eval(myScript);

					string commandStr = "";
					commandStr = "addText('<font color=\"green\">- Please type </font><font color=\"red\"><b>exit</b></font><font color=\"green\"> to leave this page</font><BR>');";
					commandStr = commandStr + "addText('Click on the keyboard icon on the top right to show/hide keyboard<BR><BR>');";
					webView.Eval(commandStr);

					var text = "";
					bool result = true;

					var activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true);

					await Task.Run(() =>
					{
						result = SSHUtilityClass.StartShell(ssh, out sessionChannelNum);
						ssh.ChannelReadAndPoll(sessionChannelNum, 1000);
						text = ssh.GetReceivedText(sessionChannelNum, "ansi");
						var lines = text.Split(new string[] { "~ $" }, StringSplitOptions.None);
						text = EncodeTerminalText(lines[0]) + "<BR><BR>~ $ ";
					});

					text = text.Replace("\r\n", "<BR>");
					text = text.Replace("\n", "<BR>");
					text = text.Replace("\r", "<BR>");

					if (!result)
					{
						activityIndicator.Hide();
						await DisplayAlert(ssh.title, ssh.error, ssh.cancel);

						if (!CheckIfAlreadyTapped())
						{
							await Navigation.PopAsync();
						}

						return;
					}

					webView.Eval("addText('" + text + "');");
					ed.Unfocus();
					activityIndicator.Hide();
					BackgroundImageSource = null;
					BackgroundColor = Color.Black;
					webView.BackgroundColor = Color.Black;
					ed.IsVisible = true;
				}
			}

			firstTimeAppearing = false;
			// Runs on every appearance, not only the first.
			DependencyService.Get<IDeviceInfoService>().SetKeyboardShrinkMode(true);
		}

		/// <summary>
		/// Escapes "&amp;" first so the entities added later aren't escaped again. Backslash and
		/// the two Unicode line separators also become entities, so the result fits in a JavaScript
		/// string literal. Null returns "". For example, "a&lt;b &amp; 'c'" becomes "a&amp;lt;b
		/// &amp;amp; &amp;#39;c&amp;#39;".
		/// </summary>
		private static string EncodeTerminalText(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value ?? "";
			}
			return value.Replace("&", "&amp;")
				.Replace("<", "&lt;")
				.Replace(">", "&gt;")
				.Replace("\"", "&quot;")
				.Replace("'", "&#39;")
				.Replace("\\", "&#92;")
				.Replace("\u2028", "&#8232;")
				.Replace("\u2029", "&#8233;");
		}

	}
}
