/*
 * Cost levels that each scan column declares, from AD_Cheap to Client_VeryExpensive.
 */
namespace EvleTra.ActiveDirectoryJanitor
{
	internal enum PropertyCost
	{
		AD_Cheap,
		DC_Medium,
		Net_Expensive,
		Client_VeryExpensive,
		None
	}
}
