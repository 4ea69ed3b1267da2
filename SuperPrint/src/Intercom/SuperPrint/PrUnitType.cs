using System.Security.Principal;

namespace Intercom.SuperPrint
{
	/// <summary>
	/// 長さの単位
	/// </summary>
	public enum PrUnitType
	{
		/// <summary>不明</summary>
		Unknown		= 0,
		/// <summary>ミリメートル</summary>
		mm			= 1,
		/// <summary>インチ</summary>
		Inch		= 2,
		/// <summary>１インチ単位</summary>
		PerInch		= 3,
		/// <summary>ピクセル</summary>
		Pixel		= 4,
		/// <summary>ポイント(DTPの印刷物を作成するために使われる印刷物用の単位。1/72インチに等しい)</summary>
		Po			= 5,
	}
	/// <summary>
	/// 解像度の方向
	/// </summary>
	public enum PrDpiOrientation
	{
		/// <summary>
		/// The codes are explicit and non-zero, so default(PrDpiOrientation), which is 0, matches
		/// neither member.
		/// </summary>
		Horizontal = 0x58,		/// <remarks>この引数は、水平 (dpiX) の解像度を返します。<see cref="PrDpiOrientation.Horizontal"/></remarks>
		Vertical = 0x5a,		/// <remarks>この引数は、垂直 (dpiY) の解像度を返します。<see cref="PrDpiOrientation.Vertical"/></remarks>
	}
}
