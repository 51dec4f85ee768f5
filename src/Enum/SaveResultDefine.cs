using System;

namespace ConfigurationManagement.Enum
{
	/// <summary>
	/// 存储结果
	/// </summary>
	public enum SaveResultDefine : byte
	{
		/// <summary>
		/// 全部存储成功
		/// </summary>
		Success = 0x00,

		/// <summary>
		/// 全部存储失败
		/// </summary>
		Failure = 0x01,

		/// <summary>
		/// 存储中部分失败
		/// </summary>
		PartFailure = 0x02,
	}
}
