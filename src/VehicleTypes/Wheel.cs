using StreamerStructs;

namespace VehicleTypes
{
	/// <summary>
	/// The numbers are used as wheel indices, so keep them fixed.
	/// </summary>
	public enum Wheel
	{
		FR = 0,	//!< The wheel at the front on the right hand side.
		FL = 1,	//!< The wheel at the front on the left hand side.
		BR = 2,	//!< The wheel at the rear on the right hand side.
		BL = 3	//!< The wheel at the rear on the left hand side.
	};
}
