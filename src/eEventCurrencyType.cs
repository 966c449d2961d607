/// <summary>
/// Analytics: how a currency change was paid for or came about (free, bought, watched for, paid in gems or dust, or
/// given by a debug tool). Sent lower-cased as the "type" of the currency events.
/// </summary>
public enum eEventCurrencyType
{
	FREE,
	PAID,
	ADVERT,
	GEMS,
	DUST,
	DEBUG,
}
