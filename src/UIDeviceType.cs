/*
 * Maps the camera's width-to-height aspect to a portrait band, checking the widest band first.
 */
using UnityEngine;

public class UIDeviceType {


	public enum Type{

		Unknow,
		Portrait3x4,// 3/4
		Portrait2x3,// 2/3
		Portrait9x16, //9/16
		Portrait9x195, //9/19.5

	}

	public static Type GetType(Camera camera){
		// Any aspect of 0.75 or more, landscape included, counts as Portrait3x4.
		if (camera.aspect >= 3f / 4f)
        {
            return Type.Portrait3x4;

        }
        else if (camera.aspect >= 2f / 3f)
        {
            return Type.Portrait2x3;

        }
        else if (camera.aspect >= 9f / 16f)
        {
            
            // Example: 1080x1920 gives 0.5625, which fails 0.75 and 0.667 and equals 9/16 exactly.
            return Type.Portrait9x16;
        }
        else if (camera.aspect >= 9f / 19.5f)
        {
            return Type.Portrait9x195;
        }else 
        {
            // Aspects narrower than 9/19.5, about 0.46, are Unknow.
            return Type.Unknow;
        }
	}
}
