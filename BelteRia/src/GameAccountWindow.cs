/*
 * Registers an account on one of three game servers, chosen by the Game value passed to the
 * constructor. The constructor fixes the endpoint, labels and input limits for that game.
 * CreateButton_Click then validates the fields, posts them as JSON over HTTPS with a pinned
 * certificate check, and reports the reply. ReadMessage pulls an optional message string from the
 * response body, and ShowResult shows every outcome in both the status text and a message box.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace BelteRia;

public partial class GameAccountWindow : Window
{
    public enum Game { Metin2, Aura, Echo }

    private readonly Game _game;
    private readonly Uri _uri;
    /// <summary>
    /// The validation callback compares this case-insensitively with the server certificate's
    /// thumbprint; a certificate with any other thumbprint fails the connection.
    /// </summary>
    private const string CertificateThumbprint = "2CDDCA4FE625D6FBA51EA00014C7344FC0D4F7C8";

    public GameAccountWindow(Game game)
    {
        InitializeComponent();
        _game = game;
        var isMetin = game == Game.Metin2;
        var isEcho = game == Game.Echo;
        // Any value other than Metin2 or Echo falls through to the aura endpoint.
        _uri = new Uri(isMetin
            ? "https://203.0.113.10:8443/api/metin2/register"
            : isEcho ? "https://203.0.113.10:8443/api/echo/register" : "https://203.0.113.10:8443/api/aura/register");

        Title = isMetin ? "Criar conta Metin2" : isEcho ? "Criar conta Echo of Soul" : "Criar conta Aura Kingdom";
        GameTitle.Text = isMetin ? "METIN2" : isEcho ? "ECHO OF SOUL" : "AURA KINGDOM";
        LoginHelp.Text = isMetin ? "Login (4 a 30 letras, números ou _)" : "Login (4 a 20 letras ou números)";
        PasswordHelp.Text = isMetin ? "Senha (8 a 16 caracteres)" : "Senha (8 a 20 letras ou números)";
        // These limits match the upper bounds of the checks in CreateButton_Click, so the boxes
        // cannot hold a login or password that is rejected only for being too long.
        LoginInput.MaxLength = isMetin ? 30 : 20;
        PasswordInput.MaxLength = isMetin ? 16 : 20;
        ConfirmInput.MaxLength = isMetin ? 16 : 20;
        EmailInput.MaxLength = 64;
        EmailLabel.Visibility = EmailInput.Visibility = isMetin ? Visibility.Visible : Visibility.Collapsed;
        CreateButton.Content = isMetin ? "CRIAR CONTA METIN2" : isEcho ? "CRIAR CONTA ECHO" : "CRIAR CONTA AURA";
    }

    private async void CreateButton_Click(object sender, RoutedEventArgs e)
    {
        // The login is trimmed and lowercased before the check, so "Player_1 " is sent as
        // "player_1"; the patterns therefore need only lowercase letters.
        var login = LoginInput.Text.Trim().ToLowerInvariant();
        // The password is not trimmed, so surrounding spaces count toward its length and are sent
        // as typed.
        var password = PasswordInput.Password;
        var email = EmailInput.Text.Trim();
        var isMetin = _game == Game.Metin2;

        if (!(isMetin ? Regex.IsMatch(login, "^[a-z0-9_]{4,30}$") : Regex.IsMatch(login, "^[a-z0-9]{4,20}$")))
        {
            ShowResult("Login fora do formato permitido.", true);
            return;
        }
        // Metin2 only limits password length (any characters, 8 to 16); Aura and Echo also restrict it
        // to ASCII letters and digits, 8 to 20.
        if (!(isMetin ? password.Length is >= 8 and <= 16 : Regex.IsMatch(password, "^[A-Za-z0-9]{8,20}$")))
        {
            ShowResult("Senha fora do formato permitido.", true);
            return;
        }
        if (password != ConfirmInput.Password)
        {
            ShowResult("As senhas não conferem.", true);
            return;
        }
        // E-mail is checked only for Metin2, where the field is visible; Aura and Echo send null.
        if (isMetin && (email.Length is < 3 or > 64 || !Regex.IsMatch(email, @"^[^\s@]+@[^\s@]+\.[^\s@]+$")))
        {
            ShowResult("Informe um e-mail válido.", true);
            return;
        }

        // The button stays disabled until the finally block re-enables it, so a second click
        // cannot start a parallel request while this one is awaited.
        CreateButton.IsEnabled = false;
        SetStatus("Conectando ao servidor Brarazo...", false);
        try
        {
            using var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (request, certificate, _, _) =>
                {
                    // The certificate must be for exactly _uri, be within its UTC validity window,
                    // and match the thumbprint. The chain and policy-error arguments are not
                    // consulted, so acceptance rests on these checks alone.
                    if (request.RequestUri != _uri || certificate is null) return false;
                    var now = DateTime.UtcNow;
                    return now >= certificate.NotBefore.ToUniversalTime() &&
                           now < certificate.NotAfter.ToUniversalTime() &&
                           certificate.Thumbprint.Equals(CertificateThumbprint, StringComparison.OrdinalIgnoreCase);
                }
            };
            // When the 15-second timeout expires, it raises TaskCanceledException, which has its
            // own catch below.
            using var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(15) };
            using var request = new HttpRequestMessage(HttpMethod.Post, _uri);
            request.Content = JsonContent.Create(new { login, password, email = isMetin ? email : null });
            request.Headers.Add("X-BelteRia", "1");
            using var response = await client.SendAsync(request);
            // A server "message" overrides the default text on both success and failure; the
            // status code alone decides whether it is shown as an error.
            var message = ReadMessage(await response.Content.ReadAsStringAsync()) ?? (response.IsSuccessStatusCode ? "Conta criada com sucesso." : "Não foi possível criar a conta agora.");
            ShowResult(message, !response.IsSuccessStatusCode);
            // Only a success clears the password fields; the login and e-mail stay filled for the
            // user.
            if (response.IsSuccessStatusCode)
            {
                PasswordInput.Clear();
                ConfirmInput.Clear();
            }
        }
        catch (HttpRequestException)
        {
            ShowResult("Não foi possível conectar ao cadastro Brarazo na porta 8443.", true);
        }
        catch (TaskCanceledException)
        {
            ShowResult("A conexão demorou demais. Tente novamente.", true);
        }
        catch (Exception)
        {
            ShowResult("Não foi possível concluir o cadastro. Tente novamente.", true);
        }
        finally
        {
            CreateButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Returns null for an empty or non-JSON body, or one without "message", so the caller picks a
    /// default. A non-string "message" makes GetString throw an exception that this catch does not
    /// handle, so the caller's generic catch reports it.
    /// </summary>
    private static string? ReadMessage(string body)
    {
        try
        {
            using var document = JsonDocument.Parse(body);
            return document.RootElement.TryGetProperty("message", out var message) ? message.GetString() : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private void SetStatus(string message, bool error)
    {
        StatusText.Text = message;
        StatusText.Foreground = new SolidColorBrush(error ? Color.FromRgb(255, 120, 84) : Color.FromRgb(109, 231, 153));
    }

    private void ShowResult(string message, bool error)
    {
        SetStatus(message, error);
        // Passing this window as the owner keeps the box modal to it, and the icon follows the
        // error flag.
        MessageBox.Show(this, message, Title, MessageBoxButton.OK, error ? MessageBoxImage.Warning : MessageBoxImage.Information);
    }
}
