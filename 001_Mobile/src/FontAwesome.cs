/*
 * Holds the glyph strings for the icon font, as C# escapes. Helper.CreateIcon puts them into
 * labels and picks the font family for each platform. UI draws its item cards with the folder,
 * file, link, code, info and star glyphs.
 */
namespace Mobile
{
    /// <summary>
    /// Glyphs of the FontAwesome font that the pages show.
    /// </summary>
    public static class FontAwesome
    {
        public const string FAHome = "\uf015";
        public const string FAStar = "\uf005";
        public const string FASearch = "\uf002";
        public const string FAEnvelopeO = "\uf003";
        public const string FAMobile = "\uf10b";
        public const string FASignOut = "\uf08b";
        public const string FARefresh = "\uf021";
        public const string FAFolderOpenO = "\uf115";
        public const string FAFile = "\uf15b";
        public const string FALink = "\uf0c1";
        public const string FACode = "\uf121";
        public const string FAInfoCircle = "\uf05a";
    }
}
