namespace NordeLix
{
    /// <summary>
    /// A contact read from a mail header: its name, its e-mail, the header's addresses and two
    /// more values the header parser leaves null.
    /// </summary>
    public class ContactAndMail
    {
        public string name;
        public string email;
        public string allEmails;
        public string extra1;
        public string extra2;

        public ContactAndMail(string name, string email, string allEmails, string extra1, string extra2)
        {
            this.name = name;
            this.email = email;
            this.allEmails = allEmails;
            this.extra1 = extra1;
            this.extra2 = extra2;
        }
    }
}
