/*
 * Shows and edits the signed-in partner's profile. On appearing, the page checks the stored portal
 * credentials. It then loads the profile from /api/v1/contacts/me along with the contact type,
 * language and country lookups, and turns stored ids and ISO codes into display labels before
 * filling the entries and selector popups. The lookup lists stay in fields so the Update handler
 * can turn the chosen state label back into its ISO code when it posts the edited profile to the
 * same endpoint. A failed or unreadable response shows the connection alert and pops the page,
 * except when an update returns an error text, which is shown while the page stays open.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Plugin.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace PritaRo
{
    public partial class PartnerPortalDetailsPage : CustomContentPage
    {
        /// <summary>
        /// Loading dialog used by both the load in OnAppearing and the update request; each path
        /// hides it after its requests return.
        /// </summary>
        IProgressDialog activityIndicator;
        /// <summary>
        /// Filled from the lookup responses in OnAppearing. The lists start empty so the Where
        /// lookups in the Update handler find nothing, rather than failing, when loading did not
        /// fill them.
        /// </summary>
        List<json_contacttype_class> contactTypeList;
        List<json_country_class> countriesList;
        /// <summary>
        /// Languages come back in the same Text/Value shape as contact types, so the same class is
        /// reused.
        /// </summary>
        List<json_contacttype_class> languagesList;

        /// <summary>
        /// Gates the credential check and profile load in OnAppearing.
        /// </summary>
        bool firstTimeAppearing;

        public PartnerPortalDetailsPage ()
		{
            contactTypeList = new List<json_contacttype_class>();
            countriesList = new List<json_country_class>();
            languagesList = new List<json_contacttype_class>();

            firstTimeAppearing = true;

            InitializeComponent ();
            // The state selector starts as a grey "-" and only becomes usable once OnAppearing
            // finds states for the profile's country.
            StateProvinceSelector.TextColor = Color.Black;
            StateProvinceSelector.SetCustomPopup(StateProvincePopupLayout);
            StateProvinceSelector.SetPopupTitle("State/Province");
            StateProvinceSelector.Text = "-";
            StateProvinceSelectorLayout.BackgroundColor = Color.Gray;

            ContactTypeSelector.TextColor = Color.Black;
            ContactTypeSelector.SetCustomPopup(ContactTypePopupLayout);
            ContactTypeSelector.SetPopupTitle("Contact Type");
            ContactTypeSelector.Text = "Please select contact type";
            LanguageSelector.TextColor = Color.Black;
            LanguageSelector.SetCustomPopup(LanguagePopupLayout);
            LanguageSelector.SetPopupTitle("Language");
            LanguageSelector.Text = "Please select language";

            this.Title = "Partner Portal";

            // Builds the update request from the current entries, posts it, and decides from the
            // response whether to close the page.
            UpdateButton.Clicked += async (sender, e) => {
                var personalDetails = new json_dam_profile_update();

                // Null entry text becomes "" so the serialized request carries empty strings
                // instead of nulls.
                personalDetails.addressLine1 = StreetAddressEditor.Text != null ? StreetAddressEditor.Text : "";
                personalDetails.officePhone = BusinessPhoneEntry.Text != null ? BusinessPhoneEntry.Text : "";
                personalDetails.city = CityEntry.Text != null ? CityEntry.Text : "";
                personalDetails.firstName = FirstNameEntry.Text != null ? FirstNameEntry.Text : "";
                personalDetails.jobTitle = JobTitleEntry.Text != null ? JobTitleEntry.Text : "";
                personalDetails.lastName = LastNameEntry.Text != null ? LastNameEntry.Text : "";
                personalDetails.cellPhone = MobilePhoneEntry.Text != null ? MobilePhoneEntry.Text : "";
                personalDetails.postalCode = ZipCodeEntry.Text != null ? ZipCodeEntry.Text : "";

                // Both selectors hold display labels. The state is mapped to its ISO code below,
                // while the language is sent as its text.
                string stateProvince = StateProvinceSelector.Text != null ? StateProvinceSelector.Text : "";
                string language = LanguageSelector.Text != null ? LanguageSelector.Text : "";

                try
                {
                    List<json_country_type_class> statesList = new List<json_country_type_class>();

                    // Takes the states of the country whose label equals the country entry's text.
                    // With no matching country, statesList stays empty and no state is found.
                    json_country_type_class[] tempStatesList = countriesList.Where(item => item.label == CountryEntry.Text).Select(item => item.States).FirstOrDefault();
                    if (tempStatesList != null) statesList = tempStatesList.ToList();

                    // Maps the selected state label to its isoCode. Texts such as "-" or "Please
                    // select State/Province" match no label, so the field keeps its value, or
                    // becomes "" if it was null.
                    string statesAbr = statesList.Where(item => item.label == stateProvince).Select(item => item.isoCode).FirstOrDefault();
                    if (statesAbr != null) personalDetails.stateProvince = statesAbr;
                    else if (personalDetails.stateProvince == null) personalDetails.stateProvince = "";

                    // FirstOrDefault yields 0 here when no language Text equals the selector text.
                    int languageID = languagesList.Where(item => item.Text == language).Select(item => item.Value).FirstOrDefault();

                }
                catch (Exception)
                {
                    // An exception while matching the lookups is handled like a lost connection:
                    // alert, then leave the page.
                    await AlertsClass.AlertInternetConnection(this, "", "");
                    await this.Navigation.PopAsync();
                    return;
                }

                personalDetails.language = language;

                var jsonObject = new json_dam_profile_update_req();
                jsonObject.profile = personalDetails;

                string serializedString = JsonConvert.SerializeObject(jsonObject, Formatting.None);

                // The dialog covers only the request and is hidden as soon as RequestToDamSafe
                // returns, whatever it returned.
                activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true, null);
                string damResponse = await JsonTokenHandler.RequestToDamSafe("/api/v1/contacts/me", serializedString, true);
                activityIndicator.Hide();

                // A null or empty response means no usable answer came back, so the page is
                // closed.
                if (damResponse == "" || damResponse == null)
                {
                    await AlertsClass.AlertInternetConnection(this, "", "");
                    await this.Navigation.PopAsync();
                    return;
                }

                // The update counts as successful only if the response parses into a non-null
                // json_dam_details. A parse exception is treated the same as a null result.
                bool isDamError = false;

                try
                {
                    if (JsonConvert.DeserializeObject<json_dam_details>(damResponse) == null)
                    {
                        isDamError = true;
                    }
                }
                catch (Exception)
                {
                    isDamError = true;
                }

                if (isDamError)
                {
                    // "Generic error" closes the page with the connection alert; any other error
                    // text is shown to the user and the page stays open for a retry.
                    if (damResponse == "Generic error")
                    {
                        await AlertsClass.AlertInternetConnection(this, "", "");
                        await this.Navigation.PopAsync();
                        return;
                    }
                    else
                    {
                        await this.DisplayAlert("Error", damResponse, "OK");
                    }
                }
                else
                {
                    // On success the user is told, and the page closes once the alert is
                    // dismissed.
                    await this.DisplayAlert("Update succesful", "The user details have been updated", "OK");
                    await this.Navigation.PopAsync();
                }

            };

        }

        /// <summary>
        /// Runs the credential check and profile load while firstTimeAppearing is true.
        /// </summary>
        protected override async void OnAppearing()
        {

            base.OnAppearing();

            if (firstTimeAppearing)
            {
                // Adds 20 units of bottom padding under the button area on devices the service
                // reports as iPhone X.
                if (DependencyService.Get<IDeviceInfoService>().IsIphoneX())
                {
                    BottomLayoutParent.Padding = new Thickness(0, 0, 0, 20);
                }

                if (DeviceUtility.DeviceFamily == DeviceFamily.tablet)
                {
                    BottomLayoutParent.BackgroundColor = Color.Black;
                    // On tablets the three selector layouts are sized to the zip code entry's
                    // rendered height so they line up with the text entries.
                    StateProvinceSelectorLayout.HeightRequest = ZipCodeEntry.Height;
                    ContactTypeSelectorLayout.HeightRequest = ZipCodeEntry.Height;
                    LanguageSelectorLayout.HeightRequest = ZipCodeEntry.Height;
                }

                // Uses the button's measured width at this point and widens it by 40%, for example
                // 100 becomes 140. Its height matches the direct phone entry.
                double currentWidth = UpdateButton.Width;

                UpdateButton.WidthRequest = currentWidth * 1.4;
                UpdateButton.HeightRequest = DirectPhoneEntry.Height;


                string login = "";
                string password = "";
                string email = "";
                // The three credential values are read from the local database into the out
                // variables.
                DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out login, out password, out email);

                // If any of login, password or email is empty, the user must log in before the
                // profile can be requested.
                if (login == "" || password == "" || email == "")
                {
                    bool answer = await DisplayAlert("Login Required", "To use this function it is necessary to login first. Do you want to login now?", "Yes", "No");

                    if (answer)
                    {
                        // The login page receives the same ForMenuPage flag, so it can return in
                        // the same way this page would.
                        await this.Navigation.PushAsync(new PartnersPortalLoginPage("") { ForMenuPage = this.ForMenuPage });
                    }
                    else
                    {
                        // When opened from the menu and the user declines, the root page is reset
                        // to home. Otherwise this page is simply popped.
                        if (this.ForMenuPage)
                        {
                            if (App.savedMainPage is RootPage)
                            {
                                (App.savedMainPage as RootPage).ResetToHomePage();
                            }
                        }
                        else
                        {
                            await this.Navigation.PopAsync();
                        }
                    }

                    // Leaving the flag true means the credential check and load run again the next
                    // time the page appears, for example after the pushed login page is closed.
                    firstTimeAppearing = true;
                    return;

                }


                activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true, null);

                // Taps on the state selector stay off during loading. They are turned back on only
                // when the profile's country turns out to have states.
                StateProvinceSelector.TapEnabled(false);


                string[] contactTypeArray = null;

                json_dam_details damInformation = null;

                bool isAnyError = false;

                string responseStr = "";


                // Requests the current profile with an empty body. An unparsable response is
                // treated like a null one and marks the load as failed.
                string customeResp = await JsonTokenHandler.RequestToDamSafe("/api/v1/contacts/me", "");

                try
                {
                    damInformation = JsonConvert.DeserializeObject<json_dam_details>(customeResp);
                }
                catch (Exception)
                {
                    damInformation = null;
                }

                if (damInformation != null && damInformation.profile != null && damInformation.profile.lmsUserName != null)
                {
                    // The profile's lmsUserName is stored in the static MainProductPage.lmsId,
                    // where other code can read it.
                    MainProductPage.lmsId = damInformation.profile.lmsUserName;
                }


                isAnyError = damInformation == null;


                responseStr = "";

                if (!isAnyError)
                {
                    // Contact types are requested only after the profile parsed. A null response
                    // leaves responseStr empty, which is flagged as an error below.
                    string ContactTypes = await JsonTokenHandler.RequestToDamSafe("/api/v1/lookup/contacttypes", "");
                    if (ContactTypes != null) responseStr = ContactTypes;
                }

                bool catchTriggered = false;

                if (responseStr.Length > 0)
                {
                    try
                    {
                        // Builds the text array for the contact type popup and, in the same pass,
                        // sets the profile's contactType text from its contactTypeId.
                        contactTypeList = JsonConvert.DeserializeObject<json_contacttype_class[]>(responseStr).ToList();
                        contactTypeArray = new string[contactTypeList.Count];

                        var counter = 0;
                        foreach (var item in contactTypeList)
                        {
                            contactTypeArray[counter] = item.Text;
                            counter++;

                            if (damInformation.profile.contactTypeId == item.Value) damInformation.profile.contactType = item.Text;
                        }
                    }
                    catch (Exception exc)
                    {
                        catchTriggered = true;
                    }
                }
                else
                {
                    isAnyError = true;
                }

                // A parse failure of the contact types counts as a load error from here on.
                isAnyError |= catchTriggered;

                if (!isAnyError)
                {
                    responseStr = "";
                    // Languages and countries use the request variant without authentication. An
                    // empty language response is not flagged as an error and just leaves the
                    // language popup empty.
                    string ContactLanguages = await JsonTokenHandler.RequestToDamNoAuthSafe("/api/v1/lookup/languages", "");
                    responseStr = ContactLanguages;
                    if (responseStr.Length > 0)
                    {
                        try
                        {
                            languagesList = JsonConvert.DeserializeObject<json_contacttype_class[]>(responseStr).ToList();

                            foreach (var item in languagesList)
                            {
                                if (item.Value == damInformation.profile.languageId) damInformation.profile.language = item.Text;
                            }
                        }
                        catch (Exception)
                        {
                            catchTriggered = true;
                        }
                    }
                }

                // Reset so that, after an earlier error, the countries branch sees an empty string
                // and sets isAnyError.
                responseStr = "";
                if (!isAnyError)
                {
                    string Countries = await JsonTokenHandler.RequestToDamNoAuthSafe("/api/v1/lookup/countries", "");
                    responseStr = Countries;
                }

                if (responseStr.Length > 0)
                {
                    try
                    {
                        countriesList = JsonConvert.DeserializeObject<json_country_class[]>(responseStr).ToList();

                        // The profile holds the country's ISO code. The first country with that
                        // code replaces it with its label, and replaces the state ISO code with
                        // the matching state label within that country only.
                        foreach (var item in countriesList)
                        {
                            if (damInformation.profile.country == item.isoCode)
                            {
                                damInformation.profile.country = item.label;

                                foreach (var subitem in item.States)
                                {
                                    if (subitem.isoCode == damInformation.profile.stateProvince)
                                    {
                                        damInformation.profile.stateProvince = subitem.label;
                                        break;
                                    }
                                }

                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        catchTriggered = true;
                    }
                }
                else
                {
                    isAnyError = true;
                }

                // Folds in parse failures of the languages or countries made after the earlier
                // check.
                isAnyError |= catchTriggered;

                // Hidden before any field filling or alert, so the alerts do not appear under the
                // loading dialog.
                activityIndicator.Hide();

                if (!isAnyError)
                {
                    try
                    {
                        // Null profile fields show as empty text. The contact type, country, state
                        // and language were already turned into labels above, when a match was
                        // found.
                        FirstNameEntry.Text = damInformation.profile.firstName != null ? damInformation.profile.firstName : "";
                        LastNameEntry.Text = damInformation.profile.lastName != null ? damInformation.profile.lastName : "";
                        EmailEntry.Text = damInformation.profile.email != null ? damInformation.profile.email : "";
                        ContactTypeSelector.Text = damInformation.profile.contactType != null && damInformation.profile.contactType != "" ? damInformation.profile.contactType : "";
                        JobTitleEntry.Text = damInformation.profile.jobTitle != null ? damInformation.profile.jobTitle : "";
                        CompanyEntry.Text = damInformation.profile.company != null ? damInformation.profile.company : "";
                        StreetAddressEditor.Text = damInformation.profile.addressLine1 != null ? damInformation.profile.addressLine1 : "";
                        CityEntry.Text = damInformation.profile.city != null ? damInformation.profile.city : "";
                        CountryEntry.Text = damInformation.profile.country != null && damInformation.profile.country != "" ? damInformation.profile.country : "";
                        StateProvinceSelector.Text = damInformation.profile.stateProvince != null && damInformation.profile.stateProvince != "" ? damInformation.profile.stateProvince : "";
                        ZipCodeEntry.Text = damInformation.profile.postalCode != null ? damInformation.profile.postalCode : "";
                        MobilePhoneEntry.Text = damInformation.profile.cellPhone != null ? damInformation.profile.cellPhone : "";
                        BusinessPhoneEntry.Text = damInformation.profile.officePhone != null ? damInformation.profile.officePhone : "";
                        LanguageSelector.Text = damInformation.profile.language != null && damInformation.profile.language != "" ? damInformation.profile.language : "";

                        // The popups list the lookup texts in the order the server returned them.
                        string[] temporalListLanguage = (from item in languagesList
                                                         select item.Text).ToArray();
                        LanguageSelector.SetPopupListSource(temporalListLanguage);

                        ContactTypeSelector.SetPopupListSource(contactTypeArray);

                        bool anyCountryError = false;
                        string[] temporalListCountry = (from item in countriesList
                                                        select item.label).ToArray();

                        // States are offered only when the country text is a known country label.
                        // Otherwise the state selector stays tap-disabled and shows whatever state
                        // text the profile had.
                        if (temporalListCountry.Contains(CountryEntry.Text))
                        {
                            try
                            {
                                var templist = (from item in countriesList
                                                where item.label == CountryEntry.Text
                                                select item.States).First().ToList();

                                var temporalListStates = (from item in templist
                                                          select item.label).ToArray();

                                // A country without states shows the same grey "-" look the
                                // constructor sets.
                                if (temporalListStates.Length < 1)
                                {
                                    StateProvinceSelector.Text = "-";
                                    StateProvinceSelector.TapEnabled(false);
                                    StateProvinceSelectorLayout.BackgroundColor = Color.Gray;
                                }
                                else
                                {
                                    // A state text that is not among this country's labels is
                                    // replaced by the prompt. The Update handler cannot map the
                                    // prompt to an ISO code.
                                    if (!temporalListStates.Contains(StateProvinceSelector.Text))
                                    {
                                        StateProvinceSelector.Text = "Please select State/Province";
                                    }

                                    StateProvinceSelector.TapEnabled(true);
                                    StateProvinceSelectorLayout.BackgroundColor = Color.White;
                                    StateProvinceSelector.SetPopupListSource(temporalListStates);
                                }
                            }
                            catch (Exception)
                            {
                                anyCountryError = true;
                            }
                        }

                        // Any failure while reading the country's states closes the page after the
                        // connection alert.
                        if (anyCountryError)
                        {
                            await AlertsClass.AlertInternetConnection(this, "", "");
                            await this.Navigation.PopAsync();
                        }
                    }
                    catch (Exception)
                    {
                        // Any other exception while filling the form also shows the connection
                        // alert and closes the page.
                        await AlertsClass.AlertInternetConnection(this, "", "");
                        await this.Navigation.PopAsync();
                    }
                }
                else
                {
                    // A failure in any of the load requests or parses ends up here.
                    await AlertsClass.AlertInternetConnection(this, "", "");
                    await this.Navigation.PopAsync();
                }

                // Drops the references to the loaded profile, the contact type array and the last
                // response once the form is filled.
                contactTypeArray = null;
                damInformation = null;
                responseStr = null;

            }

        }

    }

}
