namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// A paragraph of the terms of service, given as localization terms. Ads and Analytics mark
        /// the paragraphs that the premium build leaves out.
        /// </summary>
        public class LegalParagraph
        {
            public readonly string TextTerm;
            public readonly string ShortTextTerm;
            public readonly bool Ads;
            public readonly bool Analytics;

            public string Text => Localize.Term(TextTerm);
            public string ShortText => string.IsNullOrEmpty(ShortTextTerm) ? null : Localize.Term(ShortTextTerm);

            public LegalParagraph(string textTerm, string shortTextTerm = null, bool ads = false, bool analytics = false)
            {
                TextTerm = textTerm;
                ShortTextTerm = shortTextTerm;
                Ads = ads;
                Analytics = analytics;
            }
        }
    }
}
