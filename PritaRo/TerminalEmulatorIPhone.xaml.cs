/*
 * Runs an interactive SSH shell inside a page: a WebView shows an HTML terminal built from an
 * inline script, and an Editor collects the commands. The constructor connects the SSH client,
 * stores an alert title and message if that fails, and wires the handlers. The shell stream is
 * opened later: on Apple in the WebView's Navigated handler, which then closes it and disconnects;
 * on Android in the first OnAppearing, which keeps it open. Completed writes the editor text to
 * the shell, reads the output after fixed delays, strips echo and prompt fragments, escapes it and
 * appends it through the page's addText function. TextChanged echoes typed characters, coordinated
 * through oldText, toClearText and the "@@Cleared@@" sentinel.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Renci.SshNet;
using Renci.SshNet.Common;
using Xamarin.Forms;


namespace PritaRo
{
    public partial class TerminalEmulatorIPhone : CustomContentPage
    {
        /// <summary>
        /// Loading dialog for commands: created on the first command, then retitled and shown again
        /// for later ones.
        /// </summary>
        IProgressDialog activityIndicator = null;
        /// <summary>
        /// Terminal page: addText appends HTML and scrolls down only when more than one character
        /// arrives, so single keystroke echoes don't scroll; delChar removes the last character of
        /// the div's HTML.
        /// </summary>
        string pageHTML;
        SshHandler ssh;
        SshClient sshClient;
        /// <summary>
        /// Alert message and title shown when no usable shell exists; they stay empty if the
        /// connect error is classified as neither credential nor unknown.
        /// </summary>
        string sshError;
        string sshTitleError;
        /// <summary>
        /// Shared by Completed, Navigated and OnAppearing; Completed treats null as an error, while
        /// a closed but non-null stream passes that check.
        /// </summary>
        ShellStream shellStream;
        int sessionChannelNum;
        /// <summary>
        /// Text after the last ':' or '?' of an interactive prompt, used to prefill the editor; its
        /// length sets how many backspaces go before the next command.
        /// </summary>
        string oldText;
        /// <summary>
        /// When false, the next TextChanged event is swallowed without echo and sets it back to
        /// true, so a programmatic prefill of the editor is not echoed into the page.
        /// </summary>
        bool toClearText;

        bool processingCmd = false;
        /// <summary>
        /// Limits the setup in OnAppearing to the first appearance.
        /// </summary>
        bool firstTimeAppearing;

        public TerminalEmulatorIPhone(string mainUrl, int mainPort, string user, string password)
        {
            // addText output is inserted into single-quoted JavaScript strings, and this markup
            // uses only double quotes, so it fits inside document.write('...'). Apple gets a fixed
            // 40px font; other platforms get 90%.
            pageHTML = "<HTML><script>" +
"function addText(textToAdd)" +
"{" +
"    var div = document.getElementById(\"divID\");" +
"    div.innerHTML = div.innerHTML + textToAdd;" +
"    if (textToAdd.length > 1)" +
"    {" +
"        window.scrollBy(0, document.body.offsetHeight+20);" +
"    }" +
"}" +
"function delChar()" +
"{" +
"    var div = document.getElementById(\"divID\");" +
"    div.innerHTML = div.innerHTML.substring(0, div.innerHTML.length-1);" +
"}" +
"function changeFontSize(newSize)" +
"{" +
"    var innerDiv = document.getElementById(\"divID\");" +
"    innerDiv.style.fontSize = \"\"+newSize+\"%\";" +
"}"
            + (DeviceUtility.DeviceFamily == DeviceFamily.Apple ?
                "</script><BODY bgcolor=\"black\" text=\"white\"><a href =\"#bottom\"></a><div id=divID style=\"overflow-y:auto;font-size:40px;line-height:120%\"></div><a name =\"bottom\"></a></BODY></HTML>" :
                "</script><BODY bgcolor=\"black\" text=\"white\"><a href =\"#bottom\"></a><div id=divID style=\"overflow-y:auto;font-size:90%;line-height:90%\"></div><a name =\"bottom\"></a></BODY></HTML>");
            sshError = "";
            sshTitleError = "";
            oldText = "";
            toClearText = true;
            firstTimeAppearing = true;
            InitializeComponent();

            // Sends the editor text as one command when the user submits it, then renders the
            // cleaned reply and decides whether the editor is cleared or prefilled for a follow-up
            // prompt.
            ed.Completed += async (sender, e) =>
            {
                ed.Focus();
                // Typing exit leaves the page without sending anything to the shell.
                if (ed.Text == "exit")
                {
                    Console.WriteLine("Calling Pop Async .....");
                    await Navigation.PopAsync();
                    return;
                }

                string textFromEditor = "";
                if (ed.Text != null)
                    textFromEditor = ed.Text;

                string fromPreviousCommand = "";
                // With oldText "abc", executeString becomes "\b\b\b" plus the editor text plus
                // "\r\n". The backspaces clear the prefilled answer on the remote line before the
                // whole editor text is sent again.
                string executeString = textFromEditor + "\r\n";
                string eraseText = "";
                if (oldText != "")
                {
                    for (int i = 0; i < oldText.Length; i++)
                    {
                        eraseText += "\b";
                    }
                    executeString = eraseText + executeString;
                }
                string text = "";
                if (activityIndicator == null)
                {
                    activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true, null);
                }
                else
                {
                    activityIndicator.Title = "Please wait...";
                    activityIndicator.Show();
                }
                // Set only when no shell stream exists; exceptions inside the try block do not set
                // it.
                bool errorFound = false;
                // The blocking stream calls and sleeps run off the UI thread; the handler resumes
                // after this task to update the UI.
                await Task.Run(async () =>
                {
                    if (shellStream == null)
                    {
                        errorFound = true;
                    }
                    else
                    {
                        try
                        {
                            string oldLine = "";
                            // On Apple the Navigated handler disconnects after showing the
                            // greeting, so the first command reconnects here and opens a fresh
                            // xterm stream with no terminal modes.
                            if (!sshClient.IsConnected)
                            {
                                sshClient.Connect();
                                var termkvp = new Dictionary<Renci.SshNet.Common.TerminalModes, uint>();
                                shellStream = sshClient.CreateShellStream("xterm", 80, 60, 800, 600, 65536, termkvp);
                            }

                            // The CRLF is dropped because WriteLine adds its own line ending.
                            executeString = executeString.Replace("\r\n", "");
                            // ReadLine returns null once no line arrives within two seconds, so
                            // this loop discards leftover output before the command is sent.
                            while ((oldLine = shellStream.ReadLine(TimeSpan.FromSeconds(2))) != null)
                            {
                                Console.WriteLine("!!!!!!!! flushing data:" + oldLine);
                            }
                            shellStream.Flush();
                            Thread.Sleep(1000);
                            shellStream.WriteLine(executeString);
                            Thread.Sleep(1000);
                            shellStream.Flush();
                            // Waits in one-second steps until the shell has produced some output.
                            while (!shellStream.DataAvailable)
                            {
                                await Task.Delay(1000);
                            }
                            // Commands containing setces get two more seconds before the first
                            // read.
                            if (executeString.ToLower().Contains("setces"))
                                await Task.Delay(2000);
                            // Output is read twice, two seconds apart, to collect replies that
                            // arrive in pieces.
                            text = shellStream.Read();
                            await Task.Delay(2000);
                            text += shellStream.Read();
                        }
                        catch (Exception ex)
                        {
                            // Errors are only logged; text keeps whatever was read before the
                            // failure.
                            Console.WriteLine("exception: " + ex.ToString());
                        }

                        // If the reply is only the echo of the command (ignoring backspaces and
                        // leading whitespace), the real output has not arrived yet. Lines are then
                        // read until ten seconds pass with none; they are appended without their
                        // line endings.
                        var compareString = executeString.Replace("\b", "");
                        compareString = compareString.TrimStart();
                        if (text.Replace("\b", "").TrimStart() == compareString)
                        {
                            string oldLine = "";
                            while ((oldLine = shellStream.ReadLine(TimeSpan.FromSeconds(10))) != null)
                            {
                                Console.WriteLine(oldLine);
                                text += oldLine;
                            }
                        }
                    }
                    return;
                }
                );
                activityIndicator.Hide();
                // No shell stream: show the stored error, then leave the page unless
                // CheckIfAlreadyTapped returns true.
                if (errorFound)
                {
                    // Show the error here
                    await DisplayAlert(sshTitleError, sshError, "OK");
                    if (CheckIfAlreadyTapped())
                        return;
                    await Navigation.PopAsync();
                    return;
                }
                else
                {
                    if (text != "")
                    {
                        // The raw reply is kept, because prompt detection below needs the newlines
                        // that are later turned into <BR>.
                        string textToCheckForPassword = text;
                        // Drops a leading "~ $ " prompt (4 characters), or a "\r\n~ $ " one (6
                        // characters), only when more text follows it.
                        if (text.StartsWith("~ $ ") && text.Length > 4)
                        {
                            text = text.Substring(4);
                        }


                        if (text.StartsWith("\r\n~ $ ") && text.Length > 6)
                        {
                            text = text.Substring(6);
                        }

                        executeString = executeString.Replace("\r\n", "");
                        text = text.Replace("\b", "");
                        text = text.TrimStart();

                        executeString = executeString.Replace("\b", "");
                        executeString = executeString.TrimStart();

                        // Removes the command echo from either end. Example: command "ls", reply
                        // "ls\r\nfile1\r\n~ $ " becomes "\r\nfile1\r\n~ $ ".
                        if (text.StartsWith(executeString))
                        {
                            text = text.Substring(executeString.Length);
                        }
                        else if (text.EndsWith(executeString))
                        {
                            text = text.Substring(0, text.Length - executeString.Length);
                        }

                        // Makes the reply end in exactly one prompt: a trailing newline gets "~ $
                        // " appended, and a doubled prompt loses its last "\r\n~ $ " (6
                        // characters) or "\n~ $ " (5 characters).
                        if (text.EndsWith("\r\n") || text.EndsWith("\n"))
                        {
                            text += "~ $ ";
                        }
                        else if (text.EndsWith("~ $ \r\n~ $ "))
                        {
                            text = text.Substring(0, text.Length - 6);
                        }
                        else if (text.EndsWith("~ $ \n~ $ "))
                        {
                            text = text.Substring(0, text.Length - 5);
                        }
                        // Adds the space so the EndsWith("~ $ ") check below recognises a bare
                        // prompt.
                        if (text.EndsWith("~ $"))
                        {
                            text += " ";
                        }
                        oldText = "";
                        // The text is escaped before newlines become <BR>, so those tags are not
                        // escaped themselves.
                        text = ToPageText(text);
                        text = text.Replace("\r\n", "<BR>");
                        text = text.Replace("\n", "<BR>");
                        text = text.Replace("\r", "<BR>");
                        // Drops a second echo of the typed command, compared in its escaped form.
                        var textFromEditorReplace1 = ToPageText(textFromEditor).Replace("\n", "<br>");
                        if (text.ToLower().StartsWith(textFromEditorReplace1))
                        {
                            text = text.Substring(textFromEditorReplace1.Length);
                        }

                        // Only bold blue, bold green and the reset sequence are mapped to font
                        // tags; other colour codes pass through.
                        text = text.Replace("[1;34m", "<font color=blue>");
                        text = text.Replace("[1;32m", "<font color=green>");
                        text = text.Replace("[0m", "</font>");
                        text = text.Replace("'", "&#039");
                        text = text.Replace("\"", "&quot");



                        // Prompt detection works on the raw reply's last line. A last line
                        // containing ':' (preferred) or '?' that does not end in the shell prompt
                        // counts as a question. Example: "Password: " leaves an empty remnant, so
                        // clearing stays on; "Name [x]: bob" leaves "bob" to prefill the editor.
                        var spli = textToCheckForPassword.Split(new[] { "\n" }, StringSplitOptions.None);
                        var lastLine = spli[spli.Length - 1];
                        bool promptFound = false;
                        if (lastLine.Contains(":") || lastLine.Contains("?"))
                        {
                            if (!lastLine.EndsWith("~ $") && !lastLine.EndsWith("~ $ "))
                            {
                                var st = lastLine.Contains(":") ? ":" : "?";

                                toClearText = false;
                                var spli1 = lastLine.Split(new[] { st }, StringSplitOptions.None);
                                int last = spli1.Length - 1;
                                var splitedText = spli1[last];
                                splitedText = splitedText.TrimStart();
                                fromPreviousCommand = splitedText;
                                Console.WriteLine("SplittedText after :" + splitedText);
                                if (splitedText == "")
                                {
                                    toClearText = true;
                                }

                                oldText = splitedText;
                                text = "<BR>" + text;
                                promptFound = true;
                            }
                        }

                        // Without a question, output starts on a new line. Text of four characters
                        // or fewer gets the break only when it is exactly the prompt, and empty
                        // output becomes a new line plus the prompt.
                        if (!promptFound)
                        {
                            if (text.Length > 4 && text.Substring(0, 4) != "<BR>")
                            {
                                text = "<BR>" + text;
                            }
                            else if (text == "~ $ ")
                            {
                                text = "<BR>" + text;
                            }
                            else if (text == "")
                            {
                                text = "<BR>~ $ ";
                            }
                        }
                        // Relies on ToPageText having turned quotes into entities and doubled
                        // backslashes, so the text fits inside the single-quoted JavaScript
                        // argument.
                        webView.Eval("addText('" + text + "')");
                    }
                    else
                    {
                        oldText = "";
                    }
                    // The sentinel sets off TextChanged, which empties the editor; the second
                    // event, from the sentinel to "", skips delChar because its old value is the
                    // sentinel.
                    if (toClearText || text.EndsWith("~ $ "))
                    {
                        toClearText = true;
                        ed.Text = "@@Cleared@@";
                        oldText = "";
                    }
                    // Setting ed.Text to a different value fires TextChanged, which swallows that
                    // change while toClearText is false; an equal value fires no event, so the
                    // flag is reset directly.
                    if (fromPreviousCommand != "")
                    {
                        if (fromPreviousCommand == ed.Text)
                        {
                            if (toClearText == false)
                                toClearText = true;
                        }
                        else
                            ed.Text = fromPreviousCommand;
                        fromPreviousCommand = "";
                    }
                    // On Android the keyboard is toggled after a short delay once the reply is
                    // shown.
                    if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                    {
                        await Task.Delay(250);
                        ShowHideKeyboard();
                    }
                }
            };



            // Half a second after any resize, scrolls the page to the bottom so the latest output
            // stays visible; the height is only logged.
            webView.SizeChanged += async (sender, e) =>
            {
                await Task.Delay(500);
                var h = ((WebView)sender).Height;
                webView.Eval("window.scrollBy(0, document.body.offsetHeight+20);");
                Console.WriteLine("######   web view chnaging size:" + h.ToString());
            };


            Title = "Terminal";
            // Connects synchronously. On failure the client is set to null and the error text is
            // chosen from the classified exception message; the later handlers see the null client
            // and show that alert.
            sshClient = SSHClientUtility.GetSSHClient(mainUrl, mainPort, user, password);
            try
            {
                sshClient.Connect();
            }
            catch (Exception ex)
            {
                sshClient = null;
                Console.WriteLine("ssh connection exception:" + ex.Message);
                var errorType = SSHClientUtility.GetSSHClientError(ex.Message);
                if (errorType == SSHClientUtility.SshErrorType.CredentialError)
                {
                    sshError = "Invalid username/password";
                    sshTitleError = "Credentials Error!";
                }
                else if (errorType == SSHClientUtility.SshErrorType.UnknownError)
                {
                    sshError = "Problems while connecting to the NVR, please verify the connection status";
                    sshTitleError = "Connection Error!";
                }
            }
            RemoveHomeButton();
            if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
            {
                AbsoluteLayout.SetLayoutBounds(webView, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(webView, AbsoluteLayoutFlags.All);
            }
            else
            {
                // On Apple a page is loaded first, and Navigated then overwrites its content with
                // pageHTML through document.write.
                webView.Source = "http://" + SecurityAuditUtilities.NVRMainAddress + "/public/index.htm";
                webView.Navigated += async (sender, e) =>
                {
                    BackgroundImageSource = null;
                    this.BackgroundColor = Color.White;
                    webView.BackgroundColor = Color.White;
                    string js = "document.write('" + pageHTML + "');";
                    webView.Eval(js);
                    string jsString = "";
                    string text = "";
                    // This local dialog is separate from the field used by Completed.
                    var activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true, null);
                    await Task.Run(() =>
                    {
                        // Reads the greeting and keeps only the part before the first "~ $".
                        // Example: "Welcome\r\n~ $ " becomes "Welcome\r\n", escaped, followed by
                        // "<BR><BR>~ $ ".
                        if (sshClient != null && sshClient.IsConnected)
                        {
                            try
                            {
                                var termkvp = new Dictionary<Renci.SshNet.Common.TerminalModes, uint>();
                                shellStream = sshClient.CreateShellStream("xterm", 80, 60, 800, 600, 65536, termkvp);
                                Console.WriteLine("test1: is sshClient still connected :" + sshClient.IsConnected);
                                if (shellStream != null)
                                {
                                    text = shellStream.Read();
                                    var splitted = text.Split(new[] { "~ $" }, StringSplitOptions.None);
                                    text = ToPageText(splitted[0]) + "<BR><BR>~ $ ";
                                }

                            }
                            catch (Exception e3)
                            {
                                // A null stream makes the next command report the stored error.
                                shellStream = null;
                                Console.WriteLine("Exception while creating shell stream: " + e3.Message);
                            }

                        }
                        return;
                    });
                    // A null client means the constructor's connect failed, so the stored error is
                    // shown and the page closes.
                    if (sshClient == null || !sshClient.IsConnected)
                    {
                        activityIndicator.Hide();
                        // Show the error here
                        await DisplayAlert(sshTitleError, sshError, "OK");
                        if (CheckIfAlreadyTapped())
                            return;
                        await Navigation.PopAsync();
                        return;
                    }
                    else
                    {
                        if (sshClient != null && sshClient.IsConnected)
                        {
                            // After the greeting the stream is closed and the client disconnected;
                            // Completed reconnects on the first command.
                            shellStream?.Close();
                            sshClient.Disconnect();
                        }

                        activityIndicator.Hide();
                        jsString = "addText('<BR>');";
                        webView.Eval(jsString);
                        jsString = "addText('<font color=\"green\">Click on the keyboard icon on the top right</font><BR>');";
                        webView.Eval(jsString);
                        jsString = "addText('<font color=\"green\">to show/hide the software keyboard</font><BR>');";
                        webView.Eval(jsString);

                        // Line endings become <BR> after escaping, so the tags stay as markup.
                        text = text.Replace("\r\n", "<BR>");
                        text = text.Replace("\n", "<BR>");
                        text = text.Replace("\r", "<BR>");
                        webView.Eval("addText('" + text + "');");
                        ed.Unfocus();
                        // Sizes the WebView to fill ScrollFrame.
                        webView.HeightRequest = ScrollFrame.Height;
                        webView.WidthRequest = ScrollFrame.Width;
                        if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                            ed.IsVisible = false;
                        else
                            ed.IsVisible = true;
                    }



                };
            }
            // Toolbar icon that toggles the keyboard through ShowHideKeyboard.
            ToolbarItems.Add(new ToolbarItem("", ImagesUtility.GetImageFullPath("keyboard"), () => { ShowHideKeyboard(); }, ToolbarItemOrder.Primary, 0));


            oldText = "";
            // Mirrors editor typing into the page: growth echoes the last character, shrinking
            // calls delChar, and the toClearText flag and sentinel value suppress echoes of
            // programmatic changes.
            ed.TextChanged += (sender, e) =>
              {
                  ed.Focus();
                  if (toClearText == false)
                  {

                      toClearText = true;
                      return;
                  }

                  // Replacing the sentinel with "" starts one more event, which the shrink branch
                  // ignores.
                  if (ed.Text == "@@Cleared@@")
                  {
                      ed.Text = "";
                      return;
                  }
                  var loc = e.OldTextValue;
                  // Only the last character is echoed, so "ab" to "abc" appends "c"; a paste of
                  // several characters shows only its final one.
                  if (loc == null || e.NewTextValue.Length > loc.Length)
                  {
                      if (toClearText)
                      {
                          if (e.NewTextValue != "")
                          {
                              var typedChar = e.NewTextValue.Substring(e.NewTextValue.Length - 1);
                              typedChar = typedChar.Replace("\\", "\\\\").Replace("'", "&#039").Replace("\"", "&quot");
                              webView.Eval("addText('" + typedChar + "')");
                          }
                          toClearText = true;
                      }
                  }
                  else if (e.NewTextValue.Length < loc.Length)
                  {
                      if (loc != "@@Cleared@@" && toClearText)
                          webView.Eval("delChar()");
                  }
              };
        }

        /// <summary>
        /// Escapes text for both HTML and a single-quoted JavaScript literal. '&amp;' goes first so
        /// the entities added later are not escaped again. Example: a&lt;b's becomes
        /// a&amp;lt;b&amp;#039;s.
        /// </summary>
        private static string ToPageText(string value)
        {
            return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")
                .Replace("\\", "\\\\").Replace("'", "&#039;").Replace("\"", "&quot;");
        }

        /// <summary>
        /// Subscribed only to the Android shell stream; it logs each received line.
        /// </summary>
        private void ShellStream_DataReceived(object sender, ShellDataEventArgs e)
        {
            Console.WriteLine("Shell stream data received line:" + e.Line);
        }

        /// <summary>
        /// Both branches end with the editor focused; when already focused it first drops focus for
        /// two seconds, then refocuses and shows the editor. ActivateShrink is set before each
        /// focus change.
        /// </summary>
        async void ShowHideKeyboard()
        {
            if (ed.IsFocused)
            {
                ActivateShrink = true;
                ed.Unfocus();
                await Task.Delay(2000);
                ActivateShrink = true;
                ed.Focus();
                {
                    ed.IsVisible = true;
                }
                return;
            }
            ActivateShrink = true;
            ed.Focus();
            if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                ed.IsVisible = false;
            else
                ed.IsVisible = true;
        }

        /// <summary>
        /// On first appearance, records the WebView and ScrollFrame height in WebViewInfo. On
        /// Android it also writes the terminal page, opens a "dumb" shell that stays connected, and
        /// shows the greeting, or the stored error before leaving. Keyboard shrink mode is turned
        /// on at every appearance.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (firstTimeAppearing)
            {
                WebViewInfo = new WebViewInfoClass{
                webViewToShrink = webView,
                originalHeight = 0
                };
                WebViewInfo.originalHeight = (int)ScrollFrame.Height;
                if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                {
                    string js = "document.write('" + pageHTML + "');";
                    webView.Eval(js);
                    string jsString = "";
                    jsString = "addText('<font color=\"green\">Click on the keyboard icon on the top right to show/hide keyboard</font><BR><BR>');";
                    webView.Eval(jsString);

                    string text = "";
                    var activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true, null);
                    await Task.Run(() =>
                    {
                        if (sshClient != null && sshClient.IsConnected)
                        {
                            // This represents the window to Write to; Read from the input stream
                            // You can create multiples of these on a single SSH session to connect to the same shell
                            try
                            {
                                shellStream = sshClient.CreateShellStream("dumb", 80, 60, 800, 600, 65536);

                                if (shellStream != null)
                                {
                                    text = shellStream.Read();
                                    text = ToPageText(text);
                                    text = text.Replace("\r\n", "<BR>");
                                    var splitted = text.Split(new[] { "~ $" }, StringSplitOptions.None);
                                    // Splitting after escaping still works because "~ $" contains
                                    // no escaped characters.
                                    text = splitted[0] + "<BR><BR>~ $ ";
                                    shellStream.DataReceived += ShellStream_DataReceived;
                                }

                            }
                            catch (Exception e)
                            {
                                shellStream = null;
                                Console.WriteLine("Exception while creating shell stream: " + e.Message);
                            }


                        }
                        return;
                    });
                    webView.Eval("addText('" + text + "');");

                    ed.Unfocus();


                    // Only a missing or disconnected client triggers the alert here; a connected
                    // client with a null stream is reported when the first command is submitted.
                    if (sshClient == null || !sshClient.IsConnected)
                    {
                        activityIndicator.Hide();
                        // Show the error here
                        await DisplayAlert(sshTitleError, sshError, "OK");
                        if (CheckIfAlreadyTapped())
                            return;
                        await Navigation.PopAsync();
                        return;
                    }
                    else
                    {
                        activityIndicator.Hide();
                        BackgroundImageSource = null;
                        this.BackgroundColor = Color.Black;
                        webView.BackgroundColor = Color.Black;
                        if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                            ed.IsVisible = false;
                        else
                            ed.IsVisible = true;
                        activityIndicator = null;
                    }
                }
            }


            // Cleared after the first call, so later appearances only turn on shrink mode.
            firstTimeAppearing = false;
            DependencyService.Get<IDeviceInfoService>().SetKeyboardShrinkMode(true);
        }

    }
}
