/*
 * Request body for reading configuration: a command byte, optionally followed by a target version
 * byte.
 */
using ConfigurationManagement.Enum;
using ConfigurationManagement.Interface;
using ConfigurationManagement.Tool;
using System;

namespace ConfigurationManagement.Library.Package
{
	public class ConfigPackage : IPackage
	{


		/// <summary>
		/// 读取命令帧 (所有寄存器数据、仪表配置版本号、目标配置版本号)
		/// </summary>
		public byte GetFrame { get; set; }

		/// <summary>
		/// 目标配置版本号
		/// </summary>
		public byte? Version { get; set; }



		public ConfigPackage(byte getFrame,byte? version)
		{
			this.GetFrame = getFrame;
			this.Version = version;
		}

		/// <summary>
		/// Output is one or two bytes; for example GetFrame 0x03 with Version 5 gives {0x03, 0x05},
		/// and with Version null gives {0x03}.
		/// </summary>
		public byte[] ToBytes()
		{
			if(Version.HasValue)
				return new byte[] { GetFrame, Version.Value };
			else
				return new byte[] { GetFrame };

			
		}

	
	}
}
