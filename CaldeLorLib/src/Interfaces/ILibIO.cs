namespace CaldeLor.Lib.Interfaces;

/// <summary>
/// Contract the host application implements for output and user interaction. Input and confirmation
/// requests are asynchronous so the host can wait for the user without blocking.
/// </summary>
public interface ILibIO
{
    /// <summary>
    /// zeigt eine Meldung sofort an
    /// </summary>
    void ShowMessage(string msg);

    /// <summary>
    /// zeigt eine Meldung nach Abschluß der aktuellen Kommands an
    /// </summary>
    void FlashMessage(string msg);

    /// <summary>
    /// zeigt den Exceptiontext, falls eine Exspeption übergeben wurde
    /// </summary>
    void ShowMessage(string msg, Exception ex);

    /// <summary>
    /// Zeigt den Text im Protokoll an
    /// </summary>
    void ShowProtocol(string msg);

    /// <summary>
    /// Interaktiv eine Eingabe anfordern
    /// </summary>
    Task<string> InputAsync(string prompt, string defaultValue="");

    /// <summary>
    /// Interaktiv eine mehrzeilige Eingabe anfordern
    /// </summary>
    Task<string> InputMLAsync(string prompt, string defaultValue="");

    /// <summary>
    /// Interaktiv eine Bestätigung anfordern
    /// </summary>
    Task<bool> AscAsync(string prompt, string accept = "Ja", string cancel = "Nein");

    // Abstract Output
    void Print(string s);
    void PrintLine(string s);
}
