// Written by Local.generateKeys from the keys of local/English.
public static class Keys {
    /// <summary>
    /// Each value is its own name, the key Local.getText looks up; a key found in no language file
    /// is shown as this same text.
    /// </summary>
    public const string avatarsaved = "avatarsaved";
    public const string avatarloaded = "avatarloaded";
    public const string partunlocked = "partunlocked";
    public const string gamelost = "gamelost";
    public const string gdprquestion = "gdprquestion";
    public const string yes = "yes";
    public const string no = "no";
    public const string privacy = "privacy";
    public const string unlockquestion = "unlockquestion";
    public const string play = "play";
}
