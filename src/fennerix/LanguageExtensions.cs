/*
 * Maps each fennerix.Language value to its lowercase code; All returns a new array of System, En
 * and Ja, in that order, on each read.
 */
using System.Windows.Forms;
using System;
using System.Net.Http;
using System.Security.Cryptography;
using Lib;
using LibS3;

namespace fennerix
{
    static class LanguageExtensions
    {
        public static string StringValue(this Language language)
        {
            switch (language)
            {
                case fennerix.Language.System:
                    return "system";
                case fennerix.Language.En:
                    return "en";
                case fennerix.Language.Ja:
                    return "ja";
                default:
                    // Any value outside the three named members, such as an integer cast to the
                    // enum, throws.
                    throw new System.ArgumentException();
            }
        }

        public static Language[] All
        {
            get
            {
                return new Language[] { fennerix.Language.System, fennerix.Language.En, fennerix.Language.Ja };
            }
        }
    }
}
