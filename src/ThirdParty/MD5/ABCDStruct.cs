/*
 * Four unsigned 32-bit words, A to D, held together as one value type.
 */
namespace ThirdParty.MD5
{
	internal struct ABCDStruct
	{
		public uint A;
		public uint B;
		public uint C;
		public uint D;
	}
}
