using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Media;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Resources;
using System.Windows.Forms;
using Ralralin;
using Ralralin.Pref;

/// <summary>
/// Application-wide helpers: names, texts, sounds, messages, files and addresses. It lives in the global namespace
/// because BioDSLib has its own Utilities.
/// </summary>
public static class Utilities
{
    private static ResourceManager strings = new ResourceManager("Ralralin.Strings", typeof(Utilities).Assembly);

    static Utilities()
    {
        SoundOn = true;
    }

    public static bool SoundOn { get; set; }

    public static string GetCompanyName()
    {
        return Application.CompanyName;
    }

    public static string GetProductName()
    {
        return Application.ProductName;
    }

    public static string GetProductNameAndVersion()
    {
        return Application.ProductName + " " + Application.ProductVersion;
    }

    /// <summary>
    /// The English text of a key of the string resource, or the key itself when it has none.
    /// </summary>
    public static string GetString(string key)
    {
        string text = null;
        try
        {
            text = strings.GetString(key);
        }
        catch (MissingManifestResourceException)
        {
        }
        return text ?? key;
    }

    /// <summary>
    /// The category only tells how the text is used; the key alone finds it.
    /// </summary>
    public static string GetString(CategoryMess category, string key)
    {
        return GetString(key);
    }

    /// <summary>
    /// Plays the system sound nearest to each sound of the table, unless sound is off.
    /// </summary>
    public static void PlaySound(kSound sound)
    {
        if (!SoundOn)
            return;
        switch (sound)
        {
            case kSound.Error:
                SystemSounds.Hand.Play();
                break;
            case kSound.Warning:
            case kSound.AttentionPlease:
                SystemSounds.Exclamation.Play();
                break;
            case kSound.Infobulle:
                SystemSounds.Asterisk.Play();
                break;
            default:
                SystemSounds.Beep.Play();
                break;
        }
    }

    /// <summary>
    /// Shows a message; when the text is empty the caption is the message.
    /// </summary>
    public static DialogResult ShowMessage(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        return MessageBox.Show(owner, string.IsNullOrEmpty(text) ? caption : text, caption, buttons, icon);
    }

    public static DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        return ShowMessage(null, text, caption, buttons, icon);
    }

    /// <summary>
    /// Shows a message with its details, when there are some, under the text.
    /// </summary>
    public static DialogResult ShowMessage(IWin32Window owner, string details, string caption, string text, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        return ShowMessage(owner, details == null ? text : text + Environment.NewLine + details, caption, buttons, icon);
    }

    /// <summary>
    /// Shows the text of a key, or the message itself when it is no key.
    /// </summary>
    public static DialogResult ShowError(string message, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        return ShowMessage(GetString(message), GetProductName(), buttons, icon);
    }

    public static DialogResult ShowWinError(IWin32Window owner, int hr, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        return ShowMessage(owner, BioDSLib.Utilities.GetErrorMessage(hr), GetProductName(), buttons, icon);
    }

    /// <summary>
    /// Deletes the files that exist; a file that cannot be deleted is left.
    /// </summary>
    public static void DeleteFiles(StringCollection fileNames)
    {
        if (fileNames == null)
            return;
        foreach (string fileName in fileNames)
        {
            try
            {
                if (File.Exists(fileName))
                    File.Delete(fileName);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Deletes the default folder of the temporary videos once it is empty; with ResetAviTempFolder its videos are
    /// deleted first.
    /// </summary>
    public static void DeleteTemporaryFolder(bool ResetAviTempFolder)
    {
        string folder = Preferences.UserFolderPath + "temp\\";
        if (!Directory.Exists(folder))
            return;
        if (ResetAviTempFolder)
        {
            StringCollection videos = new StringCollection();
            videos.AddRange(Directory.GetFiles(folder, "*.avi"));
            DeleteFiles(videos);
        }
        if (Directory.GetFileSystemEntries(folder).Length == 0)
            Directory.Delete(folder);
    }

    /// <summary>
    /// The IPv4 addresses of this machine's network interfaces, loopback excepted.
    /// </summary>
    public static List<IPAddress> GetLocalIPAddresses()
    {
        List<IPAddress> addresses = new List<IPAddress>();
        foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            foreach (UnicastIPAddressInformation address in networkInterface.GetIPProperties().UnicastAddresses)
                if (address.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address.Address))
                    addresses.Add(address.Address);
        return addresses;
    }

    /// <summary>
    /// A time in milliseconds as text: 12345.6 ms gives "12346 ms", "12.346 s" or "00:12.346".
    /// </summary>
    public static string GetTimeString(double time, Preferences.TimeFormats format)
    {
        switch (format)
        {
            case Preferences.TimeFormats.Milliseconds:
                return time.ToString("0") + " ms";
            case Preferences.TimeFormats.MinutesSeconds:
                return TimeSpan.FromMilliseconds(Math.Round(time)).ToString(@"mm\:ss\.fff");
            default:
                return (time / 1000).ToString("0.000") + " s";
        }
    }
}
