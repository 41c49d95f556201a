/*
 * Carries the kind of billing event and any error text to BillingEvent handlers.
 */
namespace XLib.Extras.InAppBilling
{
  public class XInAppBillingEventArgs : EventArgs
  {
    private XInAppBillingEvent IabEvent { set => _iabEvent = value; }
    public string ErrorMessage { get; private set; }

    /// <summary>
    /// True only for text that is neither null nor empty, so null and "" both mean no error.
    /// </summary>
    public bool HasErrorMessage { get => !string.IsNullOrEmpty(ErrorMessage); }

    private XInAppBillingEvent _iabEvent;

    ///////////////////////////////////////////////////////////////////////////
    // Constructor

    public XInAppBillingEventArgs(XInAppBillingEvent iabEvent, string errorMessage)
    {
      IabEvent = iabEvent;
      ErrorMessage = errorMessage;
    }
  }
}
