namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// The email that was signed up.
    /// </summary>
    [System.Serializable]
    public class NewsletterNewData
    {
        public string email;
    }
}
