namespace Service.CreditHandler
{
    // Checkout reads Approved/Offline/Canceled, the stored-value screens Success/Failed.
    public enum CreditHandlerTransactionStatus
    {
        None,
        Approved,
        Offline,
        Canceled,
        Success,
        Failed,
        Synchronised
    }

    // The screens use several names for one step; names of one step are equal values.
    public enum StoredValueTransactionType
    {
        /// <summary>
        /// Because aliases share a value, a switch may list only one name of each, and ToString of
        /// such a value may return any of its names.
        /// </summary>
        None,
        NewAccount,
        NewRegister = NewAccount,
        Registration = NewAccount,
        LoginAccount,
        Credit = LoginAccount,
        Search = LoginAccount,
        LoginAccountForCheckout,
        CheckoutMyAccount = LoginAccountForCheckout,
        ForgotPin,
        ForgetPin = ForgotPin,
        RecoverPin = ForgotPin,
        AccountInfo,
        UpdateInformation = AccountInfo,
        LoginAmountCheckout,
        AddExistingAccount = LoginAmountCheckout,
        /// <summary>
        /// Numbered one above LoginAmountCheckout, following its alias.
        /// </summary>
        ExistingAccount
    }
}
