/*
 * Body with a start and an end frequency, stored as two 4-byte floats.
 */
using ConfigurationManagement.Enum;
using ConfigurationManagement.Interface;
using ConfigurationManagement.Tool;
using System.Linq;

namespace ConfigurationManagement.Library.Package
{
	public	class FreqPackage : IPackage
	{

		public float StartFreq { get; set; }

		public float EndFreq { get; set; }


		public FreqPackage(byte[] data)
		{
			// Expects at least 8 bytes: bytes 0–3 are the start value and bytes 4–7 are the end
			// value.
			this.StartFreq = data.SubArray(0,4).ToFloat();
			this.EndFreq = data.SubArray(4, 4).ToFloat();
		}

		public FreqPackage(float start,float end)
		{
			this.StartFreq = start;
			this.EndFreq = end;
		}

		public byte[] ToBytes()
		{
			// Writes start then end, in the same layout the byte constructor reads.
			return this.StartFreq.ToBytes().Concat(this.EndFreq.ToBytes()).ToArray();
		}
	}
}
