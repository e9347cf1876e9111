namespace SE_Visit.SALTO
{
    /// <summary>
    /// Billing Class Person.
    /// </summary>
    public class SaltoPerson
    {
        /// <summary>
        /// The ExtUserId value is the key used in the dictionary returned by GetPersons, so it is
        /// unique within one result.
        /// </summary>
        private string m_ExtUserId;
        private string m_FirstName;
        private string m_LastName;
        private string m_Gpf1;
        private string m_Gpf2;
        private string m_Gpf3;
        private string m_Gpf4;
        private string m_Gpf5;
        /// <summary>
        /// Title is filled from the precdiveinfo field of the person record.
        /// </summary>
        private string m_Title;
        /// <summary>
        /// RomCode is filled only when pfieldui is 1. Otherwise it is empty.
        /// </summary>
        private string m_RomCode;
        /// <summary>
        /// IsBanned is true only when the phomeo field reads exactly "1".
        /// </summary>
        private bool m_IsBanned;

        /// <summary>
        /// Gets or sets the ext user id.
        /// </summary>
        /// <value>The ext user id.</value>
        public string ExtUserId
        {
            get { return m_ExtUserId; }
            set { m_ExtUserId = value; }
        }
        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>The first name.</value>
        public string FirstName
        {
            get { return m_FirstName; }
            set { m_FirstName = value; }
        }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>The last name.</value>
        public string LastName
        {
            get { return m_LastName; }
            set { m_LastName = value; }
        }

        /// <summary>
        /// Gets or sets the GPF1.
        /// </summary>
        /// <value>The GPF1.</value>
        public string Gpf1
        {
            get { return m_Gpf1; }
            set { m_Gpf1 = value; }
        }

        /// <summary>
        /// Gets or sets the GPF2.
        /// </summary>
        /// <value>The GPF2.</value>
        public string Gpf2
        {
            get { return m_Gpf2; }
            set { m_Gpf2 = value; }
        }

        /// <summary>
        /// Gets or sets the GPF3.
        /// </summary>
        /// <value>The GPF3.</value>
        public string Gpf3
        {
            get { return m_Gpf3; }
            set { m_Gpf3 = value; }
        }

        /// <summary>
        /// Gets or sets the GPF4.
        /// </summary>
        /// <value>The GPF4.</value>
        public string Gpf4
        {
            get { return m_Gpf4; }
            set { m_Gpf4 = value; }
        }

        /// <summary>
        /// Gets or sets the GPF5.
        /// </summary>
        /// <value>The GPF5.</value>
        public string Gpf5
        {
            get { return m_Gpf5; }
            set { m_Gpf5 = value; }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get { return m_Title; }
            set { m_Title = value; }
        }

        /// <summary>
        /// Gets or sets the rom code.
        /// </summary>
        /// <value>The rom code.</value>
        public string RomCode
        {
            get { return m_RomCode; }
            set { m_RomCode = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Person is banned.
        /// </summary>
        /// <value>true if is banned; otherwise, false.</value>
        public bool IsBanned
        {
            get { return m_IsBanned; }
            set { m_IsBanned = value; }
        }
    }
}
