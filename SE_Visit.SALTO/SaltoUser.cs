namespace SE_Visit.SALTO
{
    /// <summary>
    /// Billing Class User.
    /// </summary>
    public struct SaltoUser
    {
        /// <summary>
        /// Being a struct, SaltoUser is copied when passed. Default fields are null, and a null
        /// ExtUserId is rejected with "No ID given."
        /// </summary>
        private string m_ExtUserId;
        private string m_FirstName;
        /// <summary>
        /// A null or empty last name means the names stored in the access system are left
        /// unchanged.
        /// </summary>
        private string m_LastName;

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
    }
}
