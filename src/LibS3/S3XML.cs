namespace LibS3 {
  public static class S3XML {
    /// <summary>
    /// Escapes text for use in XML element content or attribute values.
    /// </summary>
    public static string Escape(string text) {
      return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
    }
  }
}
