/*
 * Data body whose bytes are sent exactly as given.
 */
using ConfigurationManagement.Interface;
using ConfigurationManagement.Tool;

namespace ConfigurationManagement.Library.Package
{
	public class DataPackage : IPackage
	{

		/// <summary>
		/// 数据包
		/// </summary>
		public byte[] Data { get; set; }


		public DataPackage(byte[] data)
		{
			this.Data = data;
		}



		public byte[] ToBytes()
		{
			// The caller receives the Data array itself, so changing it changes this package.
			return Data;
		}
	}
}
