/*
 * Describes the regions offered for selection. Each entry holds its region name, host, English and
 * Japanese display names, and an optional language it is the default for. Default walks All in
 * order and returns the first entry whose LanguageDefault equals the given language, falling back
 * to All[0].
 */
namespace LibS3 {
  public struct S3EndPoint {
    readonly public string RegionName;
    readonly public string EndPoint;
    readonly public string Name;
    readonly public string JPName;
    readonly public string LanguageDefault;

    public S3EndPoint(string regionName, string endPoint, string name, string jpName, string languageDefault = null) {
      RegionName = regionName;
      EndPoint = endPoint;
      Name = name;
      JPName = jpName;
      LanguageDefault = languageDefault;
    }

    public static S3EndPoint Default(string language) {
      foreach (var endpoint in All) {
        // The null check matters: without it, Default(null) would match the first entry whose
        // LanguageDefault is null, us-east-2, instead of falling back. With the table as shown,
        // Default("ja") gives ap-northeast-1 and Default("fr") gives us-east-1.
        if (language != null && endpoint.LanguageDefault == language) {
          return endpoint;
        }
      }

      return All[0];
    }

    /// <summary>
    /// The order is significant: the first entry is the fallback for Default, and only two entries
    /// carry a LanguageDefault. The array is a public, writable static field, so edits to it change
    /// what Default returns.
    /// </summary>
    public static S3EndPoint[] All = {
      new S3EndPoint("us-east-1",      "s3.amazonaws.com",               "US East (N. Virginia)",          "米国東部（バージニア北部)", "en"),
      new S3EndPoint("us-east-2",      "s3-us-east-2.amazonaws.com",     "US East (Ohio)",                 "米国東部 (オハイオ)"),
      new S3EndPoint("us-west-1",      "s3-us-west-1.amazonaws.com",     "US West (N. California)",        "米国西部 (北カリフォルニア)"),
      new S3EndPoint("us-west-2",      "s3-us-west-2.amazonaws.com",     "US West (Oregon)",               "米国西部 (オレゴン)"),
      new S3EndPoint("ca-central-1",   "s3-ca-central-1.amazonaws.com",  "Canada (Central)",               "カナダ (中部)"),
      new S3EndPoint("ap-south-1",     "s3-ap-south-1.amazonaws.com",    "Asia Pacific (Mumbai)",          "アジアパシフィック (ムンバイ)"),
      new S3EndPoint("ap-northeast-2", "s3-ap-northeast-2.amazonaws.com","Asia Pacific (Seoul)",           "アジアパシフィック (ソウル)"),
      new S3EndPoint("ap-southeast-1", "s3-ap-southeast-1.amazonaws.com","Asia Pacific (Singapore)",       "アジアパシフィック (シンガポール)"),
      new S3EndPoint("ap-southeast-2", "s3-ap-southeast-2.amazonaws.com","Asia Pacific (Sydney)",          "アジアパシフィック (シドニー)"),
      new S3EndPoint("ap-northeast-1", "s3-ap-northeast-1.amazonaws.com","Asia Pacific (Tokyo)",           "アジアパシフィック (東京)", "ja"),
      new S3EndPoint("eu-central-1",   "s3-eu-central-1.amazonaws.com",  "EU (Frankfurt)",                 "欧州 (フランクフルト)"),
      new S3EndPoint("eu-west-1",      "s3-eu-west-1.amazonaws.com",     "EU (Ireland)",                   "欧州 (アイルランド)"),
      new S3EndPoint("eu-west-2",      "s3-eu-west-2.amazonaws.com",     "EU (London)",                    "欧州 (ロンドン)"),
      new S3EndPoint("sa-east-1",      "s3-sa-east-1.amazonaws.com",     "South America (São Paulo)",      "南米 (サンパウロ)"),
    };
  }
}
