/// <summary>
/// Holds the plain data for one card: suit, value, type, whether points are shown, and a click
/// order that starts at -1. The copy constructor takes every field, and cardPoints and CardName are
/// computed from value, suit and type on each read.
/// </summary>
public class  VIWOCardValueAndColor {
	public enum CardColor { ccDiamonds, ccHearts, ccSpades, ccClubs };
	public enum CardType { ctEmpty, ctNormal, ctMatch, ctTarget };
	public VIWOCardValueAndColor.CardColor cardColor;
	public int cardValue = 2;
	public VIWOCardValueAndColor.CardType cardType = VIWOCardValueAndColor.CardType.ctNormal;
	public bool showPoints = true;
	public int clickOrder = -1;


	public VIWOCardValueAndColor(int aCardValue, CardColor aCardColor,  bool aShowPoints = true, CardType aCardType = VIWOCardValueAndColor.CardType.ctNormal  ) {
		cardValue = aCardValue;
		cardColor = aCardColor;
		showPoints = aShowPoints;
		cardType = aCardType;
		clickOrder = -1;
	}


	public VIWOCardValueAndColor(VIWOCardValueAndColor otherCard) {
		cardValue = otherCard.cardValue;
		cardColor = otherCard.cardColor;
		showPoints = otherCard.showPoints;
		cardType = otherCard.cardType;
		clickOrder = otherCard.clickOrder;
	}


	/// <summary>
	/// Maps 14 to 11, 11 to 13 to 10, and keeps every other value unchanged; for example, 7 gives
	/// 7.
	/// </summary>
	public int cardPoints {
		get {		// 2-14 to 2-11
			if (cardValue == 14) {		// Ass
				return 11;
			} else if (cardValue > 10) {		// Bube, Dame, Koenig
				return 10;
			}
			return cardValue;
		}
	}


	public string CardName {
		get {
			if (cardType == CardType.ctEmpty) {
				return "Empty card";
			} else {
				string result = "";
				if (cardValue > 10) {
					switch (cardValue) {
						case 11:
							result = "Jack";
							break;
						case 12:
							result = "Queen";
							break;
						case 13:
							result = "King";
							break;
						default:
							result = "Ace";
							break;
					}
				} else {
					result = cardValue.ToString ();
				}
				// Prefixes the suit's enum name, then drops its first two characters, so ccHearts
				// with 12 gives "HeartsQueen".
				result = cardColor.ToString () + result;
				return result.Remove (0, 2);
			}
		}
	}
}
