namespace Briteto.VELNETIX
{
    // Enumeration which states whether this user can use the premium parts of the website
    public enum SubscriptionStatus
    {
        // In between states and 'status unobtainable'
        Undefined = -1,

        // When returned from the server, this means the customer does not have, or has not paid for
        // a subscription
        NoSubscription = 0,

        // When user has an active subscription and its paid for
        ValidSubscription,

        // When user has a 'grace period', i.e. subscription has expired but they may renew without loss of
        // entitlement
        GracePeriod,

        // When subscription exists but is expired
        Expired,

        // When subscription has been cancelled
        Cancelled,

        // When subscription is paused for a number of months
        Paused,

        // When subscription is locked due to potential misuse
        Hold,

        // From here on the status is an error (SubscriptionStatusExtensions.IsError)
        // An error that no other status names
        UndefinedError = 300,

        // When the subscription's status could not be worked out
        Unknown,

        // When subscription exists but is not active (not paid for)
        Inactive,

        // When the subscription has been refunded
        RefundedSubscription,

        // When the receipt has already been validated for a subscription
        RecieptAlreadyValidated,

        // When the product id is not one of the region's subscription products
        ProductIDError,

        // When user has not bought their subscription via any of our current providers
        NoProvider = 400,

        // When iOS purchased subscription receipt is invalid
        ReceiptInvalid,

        // When the subscription has been purchased by a different apple account, to the one claiming it
        SubscriptionInUse,

        // When the user may not claim this subscription
        Forbidden,

        // SERVER ERROR: Server has encountered an internal error and cannot resolve a response
        InternalError = 500,

        // SERVER ERROR: Error contacting external resource
        ExternalError,

        // SERVER ERROR: the server could not answer; the request may be retried (SubscriptionStatusExtensions.ShouldRetryRequest)
        ServerError,
    }
}
