/*
 * Android implementation of the network service. It sets HTTP timeouts and shares links to Twitter
 * and Facebook. It probes TCP ports on a recorder address to classify its family, switches Wi-Fi
 * to a saved network, and checks internet reachability and the current SSID.
 * CheckDeviceFamilyConnection resolves this service again through DependencyService to run two
 * CheckConnectionPort probes in parallel. SwitchCurrentConnectionAsync polls GetCurrentWifiName to
 * confirm a switch. Both sharing methods need MainActivity.mainActivity and report any exception
 * as false.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.Graphics;

using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

using Java.IO;
using Java.Security;


using Xamarin.Forms;
using Xamarin.Facebook.Share.Widget;
using Xamarin.Facebook;
using Xamarin.Facebook.Share.Model;

[assembly: Xamarin.Forms.Dependency(typeof(PritaRo.Droid.WifiSettingsService))]

namespace PritaRo.Droid
{
	public class WifiSettingsService : IWifiSettingsService
	{
		
		public void SetHttpTimeout(HttpWebRequest request, int timeout)
		{
			// HttpWebRequest.Timeout is in milliseconds.
			request.Timeout = timeout;
		}

		/// <summary>
		/// Returns true once the tweet intent has been started; that does not mean anything was
		/// posted. A null url makes EscapeDataString throw, which is caught and returns false.
		/// </summary>
		public bool SendTwitter(string title, string hashTag,string url,string quote)
		{
			bool ret = true;
			try
			{
				// The quote is appended to the title and the hashtag gets a leading space. For
				// example, title "Hi", quote "q" and hashTag "#x" produce the text "Hi q #x".
				if (quote != "")
				{
					if (title != "")
					{
						title = title + " " + quote;
					}
					else
					{
						title = quote;
					}
				}

				if(hashTag != "")
				{
					hashTag = " " + hashTag;
				}

				// The parts are URL-encoded so spaces, ampersands or hash signs stay inside their
				// query values.
				string str = "http://www.twitter.com/intent/tweet?url=" + System.Uri.EscapeDataString(url) + "&text=" + System.Uri.EscapeDataString(title + hashTag);
				var tweetIntent = new Intent(Intent.ActionView);
				tweetIntent.SetData(Android.Net.Uri.Parse(str));
				MainActivity.mainActivity.StartActivity(tweetIntent);
			}
			catch (System.Exception)
			{
				ret = false;
			}
			return ret;
		}

		public bool SendFacebook(string title, string hashTag,string url,string quote)
		{
			bool ret = true;
			try
			{
				// The callback passed to RegisterCallback is null, so the outcome of the share
				// dialog is not reported back; the method returns true once the dialog is shown.
				ICallbackManager callBackManager = CallbackManagerFactory.Create();

				ShareDialog shareDialog = new ShareDialog(MainActivity.mainActivity);

				shareDialog.RegisterCallback(callBackManager, null);

				if (quote != "")
				{
					if (title != "")
					{
						title = title + " " + quote;
					}
					else
					{
						title = quote;
					}
				}

				ShareHashtag shareHashtag = (ShareHashtag)new ShareHashtag.Builder().SetHashtag(hashTag).Build();
				// The JavaCast calls bring the builder back to ShareLinkContent.Builder after the
				// inherited setters return a base builder type, so Build yields a
				// ShareLinkContent.
				ShareLinkContent content = new ShareLinkContent.Builder().SetQuote(title).SetContentUrl(Android.Net.Uri.Parse(url)).JavaCast<ShareLinkContent.Builder>().SetShareHashtag(shareHashtag).JavaCast<ShareLinkContent.Builder>().Build();

				shareDialog.Show(content);
			}
			catch (System.Exception)
			{
				ret = false;
			}
			return ret;
		}

		/// <summary>
		/// Returns -1 when neither port answers. The R5 port maps to marchr5Mobile. The RMP port
		/// maps to a subtype chosen by series name. Both probes wait up to 6 seconds, and their
		/// blocking waits run inside Task.Run, off the caller's thread.
		/// </summary>
		public async Task<int> CheckDeviceFamilyConnection(string nvrseries, string NVRAddress,int timeoutSeconds)
		{
			int RecorderFamily = -1;	
			bool checkPortR5 = false;
			bool checkPortRMP = false;


			await Task.Run(() =>
			{
				Task<bool> R5checkTask = DependencyService.Get<IWifiSettingsService>().CheckConnectionPort(NVRAddress, ProvisioningUtilities.GetWifiConnectionPort(""), 6);
				Task<bool> RMPcheckTask = DependencyService.Get<IWifiSettingsService>().CheckConnectionPort(NVRAddress, ProvisioningUtilities.GetWifiConnectionPort("x-series"),6);

				// The R5 probe is always awaited, so a success on the R5 port wins when both
				// succeed; the RMP probe is awaited only if the R5 one failed.
				Task.WaitAny(R5checkTask, RMPcheckTask);
				if (R5checkTask.IsCompleted)
				{
					checkPortR5 = R5checkTask.Result;
					if (!checkPortR5)
					{
						Task.WaitAll(RMPcheckTask);
						checkPortRMP = RMPcheckTask.Result;
					}
				}
				else if (RMPcheckTask.IsCompleted)
				{
					checkPortRMP = RMPcheckTask.Result;
					Task.WaitAll(R5checkTask);
					checkPortR5 = R5checkTask.Result;
				}
				if (checkPortR5)
				{
					RecorderFamily = (int)RecorderFamilyType.FamilyType.marchr5Mobile;
				}
				else if (checkPortRMP)
				{
					// The comparisons ignore case, so "EL Series" matches. A null nvrseries throws
					// here, but only when the RMP port answered.
					if (nvrseries.ToLower() == "el series")
					{
						RecorderFamily = (int)RecorderFamilyType.FamilyType.marchRMP_ELS;
					}
					else if (nvrseries.ToLower() == "ridesafe xt")
					{
						RecorderFamily = (int)RecorderFamilyType.FamilyType.marchRMP_UTG;
					}
					else
					{
						RecorderFamily = (int)RecorderFamilyType.FamilyType.marchRMP;
					}

				}
				
			});
			return RecorderFamily;

		}

		/// <summary>
		/// The wait handle is signalled when the connect attempt finishes, whether it succeeded or
		/// not, so EndConnect is what surfaces a refused connection. The resulting SocketException
		/// is caught and gives false. The result is true only if the connection completes within
		/// timeoutSeconds.
		/// </summary>
		public async Task<bool> CheckConnectionPort(string NVRAddress,int port, int timeoutSeconds)
		{
			bool toReturn = false;
			await Task.Run(() =>
			{
				try
				{
					
						TcpClient client = new TcpClient();
						IAsyncResult result = client.BeginConnect(NVRAddress, port, null, null);
						bool success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(timeoutSeconds));
						if (!success)
						{
							toReturn = false;
						}
						else
						{
							client.EndConnect(result);
							toReturn = true;
						}
					


				}
				catch (Exception ex)
				{
					toReturn = false;
					System.Console.WriteLine("Check connection port for address:" + NVRAddress + " port:" + port.ToString() + " is failling with exception:" + ex.Message);
				}
			});

			return toReturn;
		}
		

		public async Task<int> SetWifi(string serialNum)
        {
			var context = Android.App.Application.Context;
			WifiManager wifiMgr = (WifiManager)context.GetSystemService(Context.WifiService);
			int errorResult = (int)ProvisioningUtilities.WifiWPSSetupPINResult.WIFI_WPSSETUP_PIN_SUCCESS;


			await Task.Run(() =>
			{
				errorResult = (int)ProvisioningUtilities.WifiWPSSetupPINResult.WIFI_WPSSETUP_PIN_ERROR_NOTFOUND;
			});
			await Task.Delay(1000);
			return errorResult;
        }

		public async Task<bool> SwitchCurrentConnectionAsync(string nvrConnectionSSID)
		{
			int netID = -1;
			await Task.Run(() =>
			{
				WifiManager b = (WifiManager)global::Android.App.Application.Context.GetSystemService(Context.WifiService);
				// Android stores saved SSIDs wrapped in double quotes, hence the quoted
				// comparison. The list can be null, for example when Wi-Fi is off, so an empty
				// list stands in.
				foreach (WifiConfiguration configuration in b.ConfiguredNetworks ?? new List<WifiConfiguration>())
				{
					if (configuration.Ssid == "\"" + nvrConnectionSSID + "\"")
					{
						netID = configuration.NetworkId;
						break;
					}
				}
				if (netID != -1)
				{
					b.Disconnect();
					if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
					{
						// The second argument is disableOthers; true leaves this the only enabled
						// saved network.
						b.EnableNetwork(netID, true);
					}
					else
					{
						b.EnableNetwork(netID, false);
					}
					b.Reconnect();
				}
			});
			if (netID != -1)
			{
				bool found = false;
				// Polls up to 5 times, one second apart. A match on the third poll returns true
				// after about 3 s plus the extra 1 s settle delay. No match after 5 polls returns
				// false.
				for (int loop = 0; loop < 5; loop++)
				{
					await Task.Delay(1000);

					if (await GetCurrentWifiName() == nvrConnectionSSID)
					{
						await Task.Delay(1000);
						found = true;
						break;
					}
				}
				
				return found;
			}

			return false;
		}

		/// <summary>
		/// Makes up to two attempts, each with a 5 s timeout. The second attempt uses the other
		/// host after a 500 ms pause, so the worst case is about 10.5 s. HttpWebRequest throws
		/// WebException for error statuses as well as network failures, and both count as no
		/// connection. Other exception types are not caught and surface through the await.
		/// </summary>
		public async Task<bool> CheckInternetConnectionAsync()
		{
			string CheckUrl = "http://www.google.com/";
			bool connectionOK = false;
			for (int loop = 0; loop < 2; loop++)
			{
				await Task.Run(() =>
				{
					try
					{
						HttpWebRequest iNetRequest = (HttpWebRequest)WebRequest.Create(CheckUrl);
						iNetRequest.Timeout = 5000;

						// Get Response
						WebResponse iNetResponse = iNetRequest.GetResponse();
						iNetResponse.Close();
						if (iNetResponse == null)
						{
							connectionOK = false;
						}
						connectionOK = true;
					}
					catch (WebException)
					{
						connectionOK = false;
					}

				}

					);
				if (connectionOK)
				{
					break;
				}
				// Breaking here on the last pass skips the pointless delay and URL change after
				// the final attempt.
				if(loop == 1)
                {
					break;
                }
				await Task.Delay(500);
				CheckUrl = "http://www.google.ca/";
			}
			return connectionOK;
		}

		public async Task<string> GetCurrentWifiName()
		{
			string wifiName = string.Empty;
			await Task.Run(() =>
			{
				try
				{
					var context = Android.App.Application.Context;
					WifiManager wifiManager = (WifiManager)context.GetSystemService(Context.WifiService);

					var wifiInfo = wifiManager.ConnectionInfo;

					// A name is read only once the supplicant has finished associating; otherwise
					// the result stays empty.
					if (wifiInfo.SupplicantState == SupplicantState.Completed)
					{
						wifiName = wifiInfo.SSID;
					}
				}
				catch (Exception)
				{
					wifiName = string.Empty;
				}

			});
			if(wifiName != null)
			{
				// Android reports a readable SSID wrapped in quotes. Trimming them lets
				// SwitchCurrentConnectionAsync compare against the plain network name.
				wifiName = wifiName.Trim(new char[] { '"' }); // Strip surrounding quotes if any  
			}
			else
			{
				wifiName = string.Empty;
			}
			
			return wifiName;
		}


	}
}
