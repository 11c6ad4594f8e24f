/*
 * Keys for the object-specific texts a scan operation returns for display.
 */
namespace EvleTra.ActiveDirectoryJanitor
{
	internal enum UserMessages
	{
		ObjectsAddedFromOu,
		ObjectsAddedFromOuCaption,
		ObjectName,
		ObjectsName,
		ObjectNameCapitalized,
		ObjectsNamecapitalized,
		PickCaption
	}
}
