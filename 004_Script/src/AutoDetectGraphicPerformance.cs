/*
 * Picks a quality level from 0 to 5 by comparing the device figure WMF with thresholds that grow
 * with the screen's pixel count. The more WMF exceeds what the current resolution needs, the
 * higher the returned level.
 */
using UnityEngine;

public class AutoDetectGraphicPerformance
{
	public static int getAutoChooseQualityLevel()
	{
		int WMC = UnityEngine.SystemInfo.graphicsShaderLevel;

		int WMF = UnityEngine.SystemInfo.graphicsPixelFillrate;
        int graphicsMemorySize = UnityEngine.SystemInfo.graphicsMemorySize;
        int processorCount = UnityEngine.SystemInfo.processorCount;
        

        // When the reported fill rate is negative, an estimate is built from the shader level and
        // then scaled by core count and graphics memory. For example, shader level 30 with 4 cores
        // and 1024 MB gives 3000 * 2 * 2 = 12000.
        if (WMF < 0)
        {
            if (WMC < 10)
                WMF = 1000;
            else if (WMC < 20)
                WMF = 1300;
            else if (WMC < 30)
                WMF = 2000;
            else
                WMF = 3000;

            if (processorCount >= 6) {
                WMF *= 3;
            }else if (processorCount >= 3) {
                WMF *= 2;
            }

            if (graphicsMemorySize >= 512)
            {
                WMF *= 2;
            }
            else if (graphicsMemorySize <= 128)
            {
                WMF /= 2;
            }
        }

		int width = UnityEngine.Screen.width;
		int height = UnityEngine.Screen.height;

		// At 1920x1080 the score is (2073600 + 120000) * 0.00003, about 65.8.
		float score = (width * height + 120000)*0.00003f;

		float[] scorePerf = new float[]{
			5,
			30,
			80,
			160,
			600,
			960,
		};

		Debug.Log(WMF.ToString() + ", " + (score*scorePerf[scorePerf.Length-1]).ToString());

		int quality = 0;
		// The result is the first index whose next threshold, score * scorePerf[quality + 1], is
		// at least WMF. With score 65.8 and WMF 12000, this first holds at 600 * 65.8 ≈ 39485, so
		// the result is 3. A WMF above every threshold ends the loop at 5.
		for (; quality < scorePerf.Length - 1; quality++)
		{
			if (WMF <= score * scorePerf[quality + 1])
				break;
		}

		return quality;
	}
}
