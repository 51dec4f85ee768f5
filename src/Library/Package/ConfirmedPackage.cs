/*
 * Reply body that holds a single store result code.
 */
using ConfigurationManagement.Enum;
using ConfigurationManagement.Interface;
using ConfigurationManagement.Tool;

namespace ConfigurationManagement.Library.Package
{
	public class ConfirmedPackage : IPackage
	{



		public SaveResultDefine SaveResult { get; set; }

		public ConfirmedPackage(byte[] data)
		{

			// Only the first byte is read, so data must hold at least one byte; a value outside
			// the defined members is kept as is.
			SaveResult = (SaveResultDefine)data[0];

		}

		public byte[] ToBytes()
		{
			return new byte[] { (byte)SaveResult };
		}
	}
}
