/*
 * Tests the contact form and HTTP error handling against a local backend server started for each
 * test. The constructor maps the backend host to that server and sets the session parent. It
 * builds the texts, the error dialog and the Contact component with an email regex and a send
 * request, then activates the root and steps once. Tests drive the form through its buttons and
 * read what the server received from backend.Requests. Dispose removes the host mapping and stops
 * the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Contact support (J29) and network errors (J30).</summary>
public class ContactTests : IDisposable
{
    /// <summary>
    /// Collects every log text; the OpenURL and Quit calls are checked through it.
    /// </summary>
    private readonly List<string> log = new List<string>();
    /// <summary>
    /// Field initialisers run before the constructor body, so the server exists when its host is
    /// mapped.
    /// </summary>
    private readonly Servers.BackendServer backend = Servers.BackendServer.Start();
    private readonly GameObject root;
    private readonly LanguageManager language;
    private readonly HttpResponseCodeHandler dialog;
    private readonly Contact contact;

    public ContactTests()
    {
        Scene.Reset();
        Application.logMessageReceived += (text, trace, type) => log.Add(text);
        // Calls to the backend host go to this test's server.
        Servers.GameHostMap.Add(Servers.BackendServer.Host, backend.Address);
        // The form prefills its email field from this parent.
        Session.parent = new Parent("maman@example.org");
        root = Scene.Root("Menu");
        language = MenuParts.Language(root);
        dialog = MenuParts.ErrorDialog(root);
        contact = Scene.Fill(Scene.Child<Contact>(root, "Contact"));
        // 500 is also the first characters-left text the form shows.
        Scene.Set(contact, "maxChar", 500);
        Get<GameObject>("contactPanel").SetActive(false);
        var regex = Scene.Child<RegexChecker>(contact.gameObject, "EmailRegex");
        Scene.Set(regex, "inputfield", Get<TMP_InputField>("emailInputfield"));
        // Requires one @ with text around it and a dot after it, and no whitespace; an address
        // without @ fails.
        Scene.Set(regex, "regex", @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        Scene.Set(contact, "emailRegex", regex);
        // Only 200 succeeds; 503 warns with server_unavailable and offers both quit and retry.
        Scene.Set(contact, "sendEmailRequest", MenuParts.Request(root, "contact", "POST",
            new HttpResponseCode { code = 200, isSuccess = true },
            new HttpResponseCode { code = 503, message = "server_unavailable", shouldWarn = true, canQuit = true, canRetry = true }));
        // The root is activated only after every field is set, then stepped once.
        root.SetActive(true);
        EngineHost.Step();
    }

    [Fact]
    public void ContactSendsTheFormToTheBackendAndEmailFactoryOpensMailto()
    {
        Get<Button>("contactButton").onClick.Invoke();
        Assert.True(Get<GameObject>("contactPanel").activeSelf);
        Assert.Equal("maman@example.org", Get<TMP_InputField>("emailInputfield").text);
        // With an empty message, all 500 characters remain.
        Assert.Equal("500", Get<TextMeshProUGUI>("charLeftText").text);
        Send("Bonjour <3\nMerci");

        // A cleared message field marks a successful send.
        Assert.True(EngineHost.RunUntil(() => Get<TMP_InputField>("messageInputfield").text == "", 5f));
        IReadOnlyDictionary<string, string> form = backend.Requests.Single(r => r.Path == "contact").Form;
        Assert.Equal("contact@support.example", form["email_destinataire"]);
        Assert.Equal("[APP] Nouveau message d'un utilisateur de l'application", form["objet"]);
        // The message is prefixed with the sender, < is escaped as &lt; and each line ends with
        // </br>.
        Assert.Equal("Message de maman@example.org :</br></br>Bonjour &lt;3</br>Merci</br>", form["message"]);
        Assert.False(Get<TextMeshProUGUI>("invalidEmailText").gameObject.activeSelf);

        Scene.Child<EmailFactory>(root, "Mail");
        EngineHost.Step();
        // Spaces are encoded as %20 and the line break as %0d%0a; the call is read from the
        // captured log.
        Assert.Contains("Application.OpenURL: mailto:support@mail.example?subject=My%20Subject&body=My%20Body%0d%0aFull%20of%20non-escaped%20chars", log);
    }

    [Fact]
    public void InvalidEmailShowsItsTextAndSendsNothing()
    {
        Get<Button>("contactButton").onClick.Invoke();
        TextMeshProUGUI invalid = Get<TextMeshProUGUI>("invalidEmailText");
        // An empty message does not show the invalid-email text.
        Send("");
        Assert.False(invalid.gameObject.activeSelf);
        Get<TMP_InputField>("emailInputfield").text = "maman.example.org";
        Send("Bonjour");
        // Without an @, the address fails the regex and the text shows.
        Assert.True(invalid.gameObject.activeSelf);
        // One second of running, after which the server must still have received nothing.
        EngineHost.RunUntil(() => false, 1f);
        Assert.Empty(backend.Requests);

        Get<TMP_InputField>("emailInputfield").text = "maman@example.org";
        Send("Bonjour");
        Assert.False(invalid.gameObject.activeSelf);
        Assert.True(EngineHost.RunUntil(() => backend.Requests.Count == 1, 5f));
    }

    [Fact]
    public void FailingCallOpensTheDialogRetryResendsBackAndQuitAndNoNetworkPanel()
    {
        GameObject errorPanel = Scene.Get<GameObject>(dialog, "errorPanel");
        // The server now answers 503 on contact.
        backend.SetStatus("contact", 503);
        Get<Button>("contactButton").onClick.Invoke();
        Send("Bonjour");
        Assert.True(EngineHost.RunUntil(() => errorPanel.activeSelf, 5f));
        // The dialog shows the localised text for the code's message key.
        Assert.Equal(language.GetText("server_unavailable"), Scene.Get<TextMeshProUGUI>(dialog, "errorText").text);
        Assert.True(Scene.Get<Button>(dialog, "retryButton").gameObject.activeSelf);
        Assert.True(Scene.Get<Button>(dialog, "quitButton").gameObject.activeSelf);
        // A failed send keeps the typed message.
        Assert.Equal("Bonjour", Get<TMP_InputField>("messageInputfield").text);

        backend.SetStatus("contact", 200);
        Scene.Get<Button>(dialog, "retryButton").onClick.Invoke();
        // Retry hides the dialog at once and sends the request again.
        Assert.False(errorPanel.activeSelf);
        Assert.True(EngineHost.RunUntil(() => Get<TMP_InputField>("messageInputfield").text == "", 5f));
        var sent = backend.Requests.Where(r => r.Path == "contact").ToList();
        Assert.Equal(2, sent.Count);
        // Equal bodies show that the retry resent the same request.
        Assert.Equal(sent[0].Body, sent[1].Body);

        backend.SetStatus("contact", 503);
        Send("Encore");
        Assert.True(EngineHost.RunUntil(() => errorPanel.activeSelf, 5f));
        // Back hides the dialog; quit is pressed afterwards even though the panel is hidden.
        Scene.Get<Button>(dialog, "backButton").onClick.Invoke();
        Assert.False(errorPanel.activeSelf);
        Scene.Get<Button>(dialog, "quitButton").onClick.Invoke();
        Assert.Contains("Application.Quit", log);
        EngineHost.RunUntil(() => false, 1f);
        // Three requests in all: back and quit send nothing more.
        Assert.Equal(3, backend.Requests.Count);

        // VerifConnection is only built here, with its no-network panel.
        GameObject noNetwork = Scene.Get<GameObject>(Scene.Fill(Scene.Child<VerifConnection>(root, "VerifConnection")), "panelConnection");
        try
        {
            // The variable is reset in finally so a failing assertion cannot leave the network off
            // for later tests.
            Environment.SetEnvironmentVariable("GAME_NETWORK", "off");
            EngineHost.Step();
            Assert.True(noNetwork.activeSelf);
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_NETWORK", null);
        }
        // With the variable cleared, one step hides the panel again.
        EngineHost.Step();
        Assert.False(noNetwork.activeSelf);
    }

    [Fact]
    public void AJsonCallGoesOutAsJsonWithTheLoginToken()
    {
        Request call = MenuParts.Request(root, "user/infos", "POST", new HttpResponseCode { code = 200, isSuccess = true });
        // A raw body string and a token go straight to Send.
        call.Send("{\"money\":5}", new Token { id_token = "t0k" });
        Assert.True(EngineHost.RunUntil(() => backend.Requests.Count == 1, 5f));
        var sent = backend.Requests[0];
        // The body is sent unchanged as JSON, with the token as a Bearer header.
        Assert.Equal(("{\"money\":5}", "application/json", "Bearer t0k"), (sent.Body, sent.ContentType, sent.Headers["Authorization"]));
    }

    public void Dispose()
    {
        // Runs after each test; the mapping is removed before the server is stopped.
        Servers.GameHostMap.Remove(Servers.BackendServer.Host);
        backend.Dispose();
    }

    /// <summary>
    /// Reads Contact's private fields.
    /// </summary>
    private T Get<T>(string field) => Scene.Get<T>(contact, field);

    /// <summary>Types the message and presses Send.</summary>
    private void Send(string message)
    {
        Get<TMP_InputField>("messageInputfield").text = message;
        Get<Button>("sendEmailButton").onClick.Invoke();
    }
}

/// <summary>Menu scene parts the news banners and the contact form share: texts, the HTTP error dialog, a
/// backend call as the scene configures it.</summary>
internal static class MenuParts
{
    public static LanguageManager Language(GameObject root)
    {
        // The texts hold a single French language entry.
        var texts = Scene.Child(root, "Language").AddComponent<LanguageManager>();
        Scene.Set(texts, "langList", new LanguageList { languageElements = new List<LanguageElement> { new LanguageElement { key = "fr", name = "Français" } } });
        return texts;
    }

    /// <summary>The dialog (built before the calls so it is registered when they start), its panels hidden.</summary>
    public static HttpResponseCodeHandler ErrorDialog(GameObject root)
    {
        HttpResponseCodeHandler dialog = Scene.Fill(Scene.Child<HttpResponseCodeHandler>(root, "HttpErrors"));
        // Both panels start hidden so a test can see when one is shown.
        Scene.Get<GameObject>(dialog, "errorPanel").SetActive(false);
        Scene.Get<GameObject>(dialog, "successPanel").SetActive(false);
        return dialog;
    }

    public static Request Request(GameObject root, string method, string type, params HttpResponseCode[] codes)
    {
        // The child is named Request plus the method, for example Request contact.
        var request = Scene.Child<Request>(root, "Request " + method);
        Scene.Set(request, "method", method);
        // Enum.Parse maps the type string, such as POST, onto the non-public RequestMethod enum; a
        // name the enum lacks throws ArgumentException.
        Scene.Set(request, "type", Enum.Parse(typeof(Request).GetNestedType("RequestMethod", BindingFlags.NonPublic), type));
        // The codes are copied into a new list for the field.
        Scene.Set(request, "responsesCode", codes.ToList());
        return request;
    }
}
