using Xunit;
using static ObdaRo.Purchases;

// Licence codes, prices and buying: nothing is granted or paid.
public class PurchaseTests
{
    // a too short code and one with a wrong checksum are refused before the server is asked; a good checksum is refused by the server
    [Fact]
    public void LicenceCodesAreRefused()
    {
        using (var s = new Session())
        {
            // The session is pointed at the local test server first, so the code that passes the
            // checksum is refused by that server.
            s.Do("click OnChangeServerButtonClicked");
            s.Do("type serverAddressInputField 127.0.0.1");
            s.Do("click OnChangeServerOKButtonClicked");
            foreach (var (code, message) in new[] { ("KAL", "The licence code is too short."), ("KALM-NPQRS", "This licence code is mistyped: please check it."), ("KPLM-NPQRS", "This licence code is not valid or has been used already.") })
            {
                s.Do("type licensecodeInput " + code);
                s.Do("click OnProVersionClicked");
                // The wait covers the server's reply to the third code; the first two are refused
                // without asking the server.
                s.Do("wait 2");
                Assert.StartsWith("scene LoginScene", s.Show());
                Assert.Contains("versionQuestionText \"" + message + "\"", s.Last);
            }
            // None of the refused codes is remembered for the next start.
            Assert.True(string.IsNullOrEmpty(UserDataSaver.instance.earlierEnteredLicensecode));
        }
    }

    // the prices come from the server's list; buying patients from the patient list goes to the subscriptions manager, unpaid
    [Fact]
    public void PricesComeFromTheServerAndBuyingPatientsEndsUnpaid()
    {
        using (var s = LoginTests.LoggedInTherapist(out _))
        {
            // Only the first and third arguments differ among the first three calls: a false first
            // argument gives 19 instead of 99, and a true third argument gives 104 instead of 99.
            Assert.Equal("99 €", PurchasePrices.GetHeadAppPrice(true, Currency.EUR, false, InAppPurchase.ProductKind.HeadApp, PurchaseRegion.ClassicGermanPoland202202));
            Assert.Equal("104 €", PurchasePrices.GetHeadAppPrice(true, Currency.EUR, true, InAppPurchase.ProductKind.HeadApp, PurchaseRegion.ClassicGermanPoland202202));
            Assert.Equal("19 €", PurchasePrices.GetHeadAppPrice(false, Currency.EUR, false, InAppPurchase.ProductKind.HeadApp, PurchaseRegion.ClassicGermanPoland202202));
            Assert.Equal("US$ 31", PurchasePrices.GetHeadAppPrice(false, Currency.USD, false, InAppPurchase.ProductKind.HAandNV, PurchaseRegion.ClassicGermanPoland202202));
            s.Do("click OnBuyPatsButtonClicked");
            s.Do("wait 2");
            Assert.StartsWith("scene SubscriptionsManagerScene", s.Show());
        }
    }
}
