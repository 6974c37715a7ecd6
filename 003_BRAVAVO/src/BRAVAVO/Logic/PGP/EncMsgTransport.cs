/*
 * Two transport modes with fixed values: Inline 0, MultipartAtt 1.
 */
namespace BRAVAVO.Logic.PGP 
{
	public enum EncMsgTransport
	{
		Inline = 0,
		MultipartAtt = 1
	}
}
