/*
 * Runs the login and register screen: a tab toggle switches one shared set of input fields between
 * login and register modes, and Submit checks the fields and then posts a form to the login
 * endpoint. A successful login response is parsed into PurpleLoginDataClass and followed by a
 * login to the cloud endpoint using the user id. If the cloud service rejects those credentials,
 * the code registers the user there and tries the cloud login again. On cloud success it stores
 * the access token, saves the login through GlobleManager and asks PlaylistManager to build
 * playlist objects. Start caches the ScreenManager and PlaylistManager instances that every
 * handler and callback uses.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PurpleLoginManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awakened instance is the one other scripts reach.
    /// </summary>
    public static PurpleLoginManager Instance { get; private set; }

    /// <summary>
    /// Loaded from saved data in Start when some exists, and replaced by a successful login
    /// response; MediaLogin then adds the access token before the object is saved.
    /// </summary>
    private PurpleLoginDataClass purpleLogin;

    [Header("Login/Register")]
    private bool isRegister;
    [SerializeField] private Image loginOrange;
    [SerializeField] private Image registerOrange;
    [SerializeField] private TMP_InputField firstName;
    [SerializeField] private TMP_InputField lastName;
    [SerializeField] private TMP_InputField email;
    [SerializeField] private TMP_InputField password;
    [SerializeField] private TMP_InputField confirmPassword;
    [SerializeField] private GameObject forgetPassword;
    [SerializeField] private GameObject submitButton;

    [Header("Rejister Complete Popup")]
    [SerializeField] private GameObject registerCompletePopup;
    [SerializeField] private TMP_Text registerMail;
    
    [Header("Forget Password Popup")]
    [SerializeField] private GameObject forgetPasswordPopup;
    [SerializeField] private TMP_InputField emailForForget;

    ScreenManager screenManager;
    PlaylistManager playlistManager;

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        screenManager = ScreenManager.Instance;
        playlistManager = PlaylistManager.Instance;

        // Forces login mode at startup, which also hides the register-only fields and clears every
        // input.
        Button_Login_Register(0);

        if (GlobleManager.HasPurpleLogin())
        {
            purpleLogin = GlobleManager.GetPurplelogin();
        }
    }

    private void Update()
    {
        HandleTabNavigation();
    }

    /// <summary>
    /// A value of 1 selects register and any other value selects login. For example, 0 enables
    /// loginOrange, hides firstName's parent object and the confirm field, and shows the
    /// forget-password link. All five fields are cleared so text typed in one mode does not carry
    /// into the other.
    /// </summary>
    public void Button_Login_Register(int num)
    {
        isRegister = num == 1;
        loginOrange.enabled = !isRegister;
        registerOrange.enabled = isRegister;

        firstName.transform.parent.gameObject.SetActive(isRegister);
        confirmPassword.gameObject.SetActive(isRegister);
        forgetPassword.SetActive(!isRegister);

        firstName.text = lastName.text = email.text = password.text = confirmPassword.text = "";
    }

    /// <summary>
    /// Tab only moves focus forward and stops at the submit button; when focus is on the button or
    /// any other object, nothing happens. It acts only while the login screen is showing and both
    /// popups are closed, so fields inside the popups keep their default behaviour.
    /// </summary>
    private void HandleTabNavigation()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (screenManager.purpleLogInScreen.activeInHierarchy && !registerCompletePopup.activeInHierarchy && !forgetPasswordPopup.activeInHierarchy)
            {
                GameObject currentSelected = EventSystem.current.currentSelectedGameObject;

                if (!isRegister) // login screen
                {
                    if (currentSelected == email.gameObject)
                    {
                        SetFocus(password);
                    }
                    else if (currentSelected == password.gameObject)
                    {
                        SetFocus(submitButton);
                    }
                }
                else // register screen
                {
                    if (currentSelected == firstName.gameObject)
                    {
                        SetFocus(lastName);
                    }
                    else if (currentSelected == lastName.gameObject)
                    {
                        SetFocus(email);
                    }
                    else if (currentSelected == email.gameObject)
                    {
                        SetFocus(password);
                    }
                    else if (currentSelected == password.gameObject)
                    {
                        SetFocus(confirmPassword);
                    }
                    else if (currentSelected == confirmPassword.gameObject)
                    {
                        SetFocus(submitButton);
                    }
                }
            }
        }
    }

    public void Button_Skip()
    {
        screenManager.SetActiveScreen(screenManager.allLoginsScreen);
    }

    public void Button_Submit()
    {
        if (isRegister)
            Register();
        else
            Login();
    }

    /// <summary>
    /// Checks run in order and return at the first failure, so the user sees one message at a time.
    /// The match test uses the raw text but the length test trims it first: "  abc  " matches
    /// itself yet trims to 3 characters and is rejected. The form sends trimmed values.
    /// </summary>
    private void Register()
    {
        if (string.IsNullOrWhiteSpace(firstName.text))
        {
            ShowToast("FirstName can't be empty");
            return;
        }
        if (string.IsNullOrWhiteSpace(lastName.text))
        {
            ShowToast("LastName can't be empty");
            return;
        }
        if (string.IsNullOrWhiteSpace(email.text))
        {
            ShowToast("Email can't be empty");
            return;
        }
        if (!IsValidEmail(email.text))
        {
            ShowToast("Enter valid email");
            return;
        }
        if (string.IsNullOrWhiteSpace(password.text))
        {
            ShowToast("Password can't be empty");
            return;
        }
        if (string.IsNullOrWhiteSpace(confirmPassword.text))
        {
            ShowToast("Confirm Password can't be empty");
            return;
        }
        if (password.text != confirmPassword.text)
        {
            ShowToast("Password not matched!");
            return;
        }

        if (password.text.Trim().Length < 6)
        {
            ShowToast("Password should be at least 6 characters!");
            return;
        }

        ShowLoader(true);
        WWWForm form = new WWWForm();
        form.AddField("first_name", firstName.text.Trim());
        form.AddField("last_name", lastName.text.Trim());
        form.AddField("email", email.text.Trim());
        form.AddField("password", password.text.Trim());

        string url = screenManager.endPointData.endpoint.login + "/api/register";
        Debug.Log("ApiCall: " + url);
        GlobleManager.SendApiRequest(url, GlobleManager.RequestType.POST, null, null, form, response =>
        {
            ShowLoader(false);

            // Success is detected by a phrase in the response body; a response without that phrase
            // hides the loader and shows nothing.
            if (response.Contains("registered successfully"))
            {
                Debug.Log("Registered Successfully");

                // Stores the field text as typed, not the trimmed value that was sent.
                GlobleManager.SavePurplePassword(password.text);

                registerMail.text = email.text;
                registerCompletePopup.SetActive(true);
            }
        },
        error =>
        {
            ShowLoader(false);
            Debug.LogError(error);

            string toastMsg = "Registration failed!";
            // Any error other than the taken-email case falls back to the generic message.
            if (error.Contains("already been taken"))
            {
                toastMsg = "Email has already been taken.";
            }
            ShowToast(toastMsg);
        },
        false);
    }

    /// <summary>
    /// Closes the registration popup and switches to login mode, which also clears all fields.
    /// </summary>
    public void Button_CheckStatus()
    {
        Button_Login_Register(0);
        registerCompletePopup.SetActive(false);
    }

    /// <summary>
    /// Only email and password are checked here; the register-only fields are hidden in this mode
    /// and are not sent.
    /// </summary>
    private void Login()
    {
        if (string.IsNullOrWhiteSpace(email.text))
        {
            ShowToast("Email can't be empty");
            return;
        }
        if (!IsValidEmail(email.text))
        {
            ShowToast("Enter valid email");
            return;
        }
        if (string.IsNullOrWhiteSpace(password.text))
        {
            ShowToast("Password can't be empty");
            return;
        }

        ShowLoader(true);

        WWWForm form = new WWWForm();
        form.AddField("email", email.text.Trim());
        form.AddField("password", password.text.Trim());

        string url = screenManager.endPointData.endpoint.login + "/api/login";
        Debug.Log("ApiCall: " + url);
        GlobleManager.SendApiRequest(url, GlobleManager.RequestType.POST, null, null, form, response =>
        {
            Debug.Log("Login Response received");

            // Reset on every successful HTTP response, before the body is checked for the success
            // phrase.
            SettingManager.KeepCloudPlaylistAsLocal = 0;
            if (response.Contains("Login Successfully"))
            {
                // JsonUtility leaves fields that are missing from the JSON at their defaults;
                // MediaLogin writes access_token afterwards.
                purpleLogin = JsonUtility.FromJson<PurpleLoginDataClass>(response);

                GlobleManager.SavePurplePassword(password.text);

                Debug.Log("Go for Media login");
                // The loader stays visible; MediaLogin or RegisterMediaUser hides it when the
                // chain ends.
                MediaLogin();
            }
            else
            {
                ShowLoader(false);
                ShowToast("Login failed!");
            }
        },
        error =>
        {
            ShowLoader(false);

            Debug.LogError(error);

            // The first phrase found decides the message, so the order of these checks matters
            // only when an error holds more than one phrase.
            string toastMsg = "Login failed!";
            if (error.Contains("Invalid email or password"))
            {
                toastMsg = "Invalid email or password";
            }
            else if (error.Contains("verify your email"))
            {
                toastMsg = "Please verify your email first.";
            }
            else if (error.Contains("Invalid credentials"))
            {
                toastMsg = "Invalid credentials.";
            }
            else if (error.Contains("User not found"))
            {
                toastMsg = "User not found.";
            }
            else if (error.Contains("Email not registered"))
            {
                toastMsg = "Email not registered.";
            }
            else if (error.Contains("Your account is inactive"))
            {
                toastMsg = "Your account is inactive.";
            }
            ShowToast(toastMsg);
        },
        false);
    }

    /// <summary>
    /// Posts a JSON body to the cloud /login endpoint with the user id as the username. On success,
    /// the access token (null if the key is absent) is written into purpleLogin before it is saved.
    /// </summary>
    private void MediaLogin()
    {
        string url = screenManager.endPointData.endpoint.cloud + "/login";
        Debug.Log("ApiCall: " + url);

        // The same JSON string is passed to RegisterMediaUser, so registration and the retried
        // login use identical credentials.
        string json = "{\"username\":\"" + purpleLogin.data.user.user_id + "\",\"password\":\"YOUR_MEDIA_PASSWORD\"}";
        GlobleManager.SendApiRequest(url, GlobleManager.RequestType.POST, new Dictionary<string, string> { { "Content-Type", "application/json" } }, json, null, mediaLoginResponse =>
        {
            ShowLoader(false);

            JObject mediaLoginData = JObject.Parse(mediaLoginResponse);
            purpleLogin.data.access_token = mediaLoginData["access_token"]?.ToString();
            Debug.Log("access_token received");

            GlobleManager.SavePurpleLogin(purpleLogin);

            ShowToast("Login Successfully");

            playlistManager.CreatePlaylistObj(false);
        },
        mediaLoginError =>
        {
            Debug.LogError(mediaLoginError);

            // This reply is treated as "no cloud account yet": the code registers the account and
            // then runs MediaLogin again.
            if (mediaLoginError.Contains("Bad username or password"))
            {
                Debug.Log("Go for Media register");
                RegisterMediaUser(json);
            }
            else
            {
                ShowLoader(false);
                if (mediaLoginError.Contains("You have exceeded the rate limit. Please try again later"))
                {
                    ShowToast("You have exceeded the rate limit. Please try again later.");
                }
                else
                {
                    ShowToast("Something went wrong, please try again.");
                }
            }
        }
        , true);
    }

    /// <summary>
    /// On a success phrase this calls MediaLogin again with the loader still visible; every other
    /// outcome hides the loader and shows the generic message.
    /// </summary>
    private void RegisterMediaUser(string json)
    {
        string url = screenManager.endPointData.endpoint.cloud + "/register";
        Debug.Log("ApiCall: " + url);

        GlobleManager.SendApiRequest(url, GlobleManager.RequestType.POST, new Dictionary<string, string> { { "Content-Type", "application/json" } }, json, null, res =>
        {
            if (res.Contains("User registered successfully"))
            {
                Debug.Log("User registered successfully");
                MediaLogin();
            }
            else
            {
                ShowLoader(false);
                ShowToast("Something went wrong, please try again.");
            }
        },
        error =>
        {
            Debug.LogError(error);

            ShowLoader(false);
            ShowToast("Something went wrong, please try again.");
        }
        , true);
    }

    /// <summary>
    /// Only checks that the field is not blank; there is no format check, and the text is sent
    /// untrimmed. The popup closes only when the response contains the exact phrase, including its
    /// double space.
    /// </summary>
    public void Button_SendMail()
    {
        if (string.IsNullOrWhiteSpace(emailForForget.text))
        {
            ShowToast("Please enter your email address!");
            return;
        }
        ShowLoader(true);

        WWWForm form = new WWWForm();
        form.AddField("email", emailForForget.text);

        string url = screenManager.endPointData.endpoint.login + "/api/forgot-password";
        Debug.Log("ApiCall: " + url);
        GlobleManager.SendApiRequest(url, GlobleManager.RequestType.POST, null, null, form, response =>
        {
            ShowLoader(false);
            if (response.Contains("Password Reset link has been sent to  User Email id"))
            {
                ShowToast("Password Reset link has been sent to  User Email id");
                forgetPasswordPopup.SetActive(false);
            }
        },
        error =>
        {
            ShowLoader(false);

            Debug.LogError(error);

            string toastMsg = "Something went wrong!";
            if (error.Contains("No User Is asoociated with this account"))
            {
                toastMsg = "No User Is asoociated with this account";
            }
            ShowToast(toastMsg);
        },
        false);
    }

    /// <summary>
    /// Marks that the login screen was opened from settings; CheckBackCall reads it once and then
    /// resets it.
    /// </summary>
    bool FromSetting;
    /// <summary>
    /// Switches modes exactly as Button_Login_Register does, and also sets FromSetting so that
    /// going back returns to the settings screen.
    /// </summary>
    public void Button_Login_Register_ForSetting(int num)
    {
        FromSetting = true;
        isRegister = num == 1;
        loginOrange.enabled = !isRegister;
        registerOrange.enabled = isRegister;

        firstName.transform.parent.gameObject.SetActive(isRegister);
        confirmPassword.gameObject.SetActive(isRegister);
        forgetPassword.SetActive(!isRegister);

        firstName.text = lastName.text = email.text = password.text = confirmPassword.text = "";
    }

    /// <summary>
    /// Does nothing unless the login screen is active. When the screen was opened from settings, it
    /// switches back after 0.5 seconds through Invoke, which looks the method up by name, so
    /// renaming OpenSettingScreen would break this path. Otherwise it asks the user to confirm
    /// quitting.
    /// </summary>
    public void CheckBackCall()
    {
        if (screenManager.purpleLogInScreen.activeInHierarchy)
        {
            if (FromSetting)
            {
                Invoke("OpenSettingScreen", 0.5f);
                FromSetting = false;
            }
            else
            {
                screenManager.ShowExitPopup("Exit", "Are you sure you want to exit?", "Exit", "Cancel", () =>
                {
                    Debug.Log("Application Quit");
                    Application.Quit();
                }, null);
            }
        }
    }

    void OpenSettingScreen()
    {
        screenManager.SetActiveScreen(screenManager.settingScreen);
    }

    void SetFocus(GameObject go)
    {
        EventSystem.current.SetSelectedGameObject(go);
    }

    void SetFocus(TMP_InputField input)
    {
        SetFocus(input.gameObject);
    }

    void ShowToast(string message)
    {
        screenManager.ShowToast(message, 2f);
    }

    void ShowLoader(bool show)
    {
        screenManager.IsLoaderActive(show);
    }

    bool IsValidEmail(string email)
    {
        email = email.Trim();
        string pattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
        return Regex.IsMatch(email, pattern);
    }
}

/// <summary>
/// Matches the shape of the login response; it is Serializable so that JsonUtility can fill it and
/// GlobleManager can save it.
/// </summary>
[System.Serializable]
public class PurpleLoginDataClass
{
    public PL_DataClass data;
}

[System.Serializable]
public class PL_DataClass
{
    public string token;
    public PL_UserClass user;
    /// <summary>
    /// Not filled by the login response parse; MediaLogin copies it from the cloud login reply.
    /// </summary>
    public string access_token;
}

[System.Serializable]
public class PL_UserClass
{
    public string user_id;
    public string customer_id;
    public string first_name;
    public string last_name;
    public string email;
    public string profile_picture;
    public string phone_no;
    public int status;
    public string deleted_at;
}
