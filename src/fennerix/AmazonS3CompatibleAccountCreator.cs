namespace fennerix {
    /// <summary>
    /// Returns information about the Amazon S3 account creator for passing off to UI elements that create a new account.
    /// </summary>
    class AmazonS3CompatibleAccountCreator : AccountCreator {
        /// <summary>
        /// Localised short name version of the account title.
        /// </summary>
        public string Name => StringManager.Instance.Get(StringID.amazonS3CompatibleAccountName);

        /// <summary>
        /// Empty string.
        /// </summary>
        public string Description => "";

        /// <summary>
        /// Set of images for the account icons.
        /// </summary>
        public ImageSet Image => ImageManager.Instance.Get(ImageID.AmazonS3Compatible);

        /// <summary>
        /// Create an edit control to create/modify an Amazon S3 compatible account.
        /// </summary>
        /// <returns>Control that can be added to the UI</returns>
        public AccountEditControl CreateEditControl(AccountEditControlAccessor accessor) {
            // No account exists yet when creating one, so the control is given null instead of an
            // account to edit.
            return new AmazonS3CompatibleAccountEditControl(accessor, null); //Account set to null
        }
    }
}
