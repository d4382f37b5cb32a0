/*
 * Static helpers that compute mean, population variance, standard deviation, interpolated
 * percentiles and median over float or int lists. They also provide normal-distribution functions
 * that turn a value into a z-score and a cumulative rank, and they map a z-score or rank to a
 * color band. Int overloads convert to floats and forward to the float versions. Null or empty
 * lists, a fraction outside 0..1 and a zero sd log through Debug.LogError and return 0 instead of
 * throwing. HAStatisticsTest builds a sample from the Gauss density and logs the results.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static class HAStatistics {
	/// <summary>
	/// Null in gives null out, so int overloads reach the float version's empty-list check and
	/// return 0.
	/// </summary>
	private static List<float> IntList2FloatList(List<int> intList) {
		List<float> res = null;
		
		if (intList != null) {
			res = new List<float>();
			
			foreach (int val in intList) {
				res.Add(val);
			}
		}
		
		return res;
	}
	
	public static float Mean(List<float> valueList) {
		float res = 0f;
		
		if (valueList == null || valueList.Count == 0) {
			Debug.LogError("Mean can't be calculated from empty list");
		}
		else {
			float sum = 0.0f;
			
			foreach (float val in valueList) {
				sum += val;
			}
			
			// For {1,2,3}, the sum 6 over 3 items gives 2.
			res = sum / valueList.Count;
		}
		
		return res;
	}
	
	public static float Mean(List<int> valueList) {
		return Mean(IntList2FloatList(valueList));
	}
	
	public static float Variance(List<float> valueList) {
		float res = 0f;
		
		if (valueList == null || valueList.Count == 0) {
			Debug.LogError("Variance can't be calculated from empty list");
		}
		else {
			float mean = Mean(valueList);
			float sum = 0.0f;
			
			foreach (float val in valueList) {
				sum += (val - mean) * (val - mean);
			}
			
			// Divides by Count, not Count-1: {1,2,3} gives (1+0+1)/3 ≈ 0.667.
			res = sum / valueList.Count;
		}
		
		return res;
	}
	
	public static float Variance(List<int> valueList) {
		return Variance(IntList2FloatList(valueList));
	}
	
	public static float StandardDeviation(List<float> valueList) {
		float res = 0f;
		
		if (valueList == null || valueList.Count == 0) {
			Debug.LogError("Standard deviation can't be calculated from empty list");
		}
		else {
			// For {1,2,3}, √0.667 ≈ 0.816.
			res = Mathf.Sqrt(Variance(valueList));
		}
		
		return res;
	}
	
	public static float StandardDeviation(List<int> valueList) {
		return StandardDeviation(IntList2FloatList(valueList));
	}
	
	/// <summary>
	/// percentage is a fraction from 0 to 1, not 0 to 100.
	/// </summary>
	public static float Quartile(List<float> valueList, float percentage) {
		float res = 0f;
		
		if (valueList == null || valueList.Count == 0) {
			Debug.LogError("Quartile can't be calculated from empty list");
		}
		else if (percentage < 0f || percentage > 1.0f) {
			Debug.LogError("Percentage must be a value between 0 and 1");
		}
		else if (valueList.Count == 1) {
			if (percentage == 0.5f) {
				res = valueList[0];
			}
		}
		else {
			// Sorts a copy so the caller's list keeps its order.
			List<float> values = new List<float>(valueList);
			values.Sort();
			// Interpolates linearly between neighbours. For sorted {1,2,3,4} and 0.25, ind is
			// 0.75, giving lerp(1,2,0.75) = 1.75. At 1.0, ind is exactly 3 with rest 0, so
			// intPart+1 is never read.
			float ind = (values.Count-1) * percentage;
			int intPart = Mathf.FloorToInt(ind);
			float rest = ind - intPart;
			
			if (rest > 0f) {
				res = Mathf.Lerp(values[intPart], values[intPart + 1], rest);
			}
			else {
				res = values[intPart];
			}
		}
		
		return res;
	}
	
	public static float Quartile(List<int> valueList, float percentage) {
		return Quartile(IntList2FloatList(valueList), percentage);
	}
	
	public static float Median(List<float> valueList) {
		float res = 0f;
		
		if (valueList == null || valueList.Count == 0) {
			Debug.LogError("Median can't be calculated from empty list");
		}
		else {
			// For {1,2,3,4}, ind is 1.5, giving 2.5.
			res = Quartile(valueList, 0.5f);
		}
		
		return res;
	}
	
	public static float QuartilStandardDeviation(List<float> valueList) {
		float res = 0f;
		
		if (valueList == null || valueList.Count == 0) {
			Debug.LogError("Standard deviation can't be calculated from empty list");
		}
		else {
			// Half the distance between the values at fractions 0.1587 and 0.8413 of the sorted
			// list; values beyond those fractions don't affect it.
			res = (Quartile(valueList, 0.8413f) - Quartile(valueList, 0.1587f))/2f;
		}
		
		return res;
	}
	
	public static float QuartilStandardDeviation(List<int> valueList) {
		return QuartilStandardDeviation(IntList2FloatList(valueList));
	}
	
	public static float Median(List<int> valueList) {
		return Median(IntList2FloatList(valueList));
	}
	
	public static float ZValue(float value, float mean, float sd) {
		if (sd == 0f) {
			Debug.LogError("ZValue can't be calculated from SD==0");
			return 0f;
		}
		else {
		// For 130, mean 100 and sd 15, z is 2.
		return (value - mean)/sd;
		}
	}
	
	public static float RecentileRank(float value, float mean, float sd) {
		if (sd == 0f) {
			Debug.LogError("Recentile rank can't be calculated from SD==0");
			return 0f;
		}
		else {
		// Gives the share of a normal distribution below value, from 0 to 1; a value equal to the
		// mean gives 0.5.
		return Phi(ZValue(value, mean, sd));
		}
	}
		
	/// <summary>
	/// Polynomial approximation of the error function for x ≥ 0; negative inputs use its odd
	/// symmetry, so Erf(-x) = -Erf(x).
	/// </summary>
	private static float Erf(float x) {
		float a1 =  0.254829592f;
		float a2 = -0.284496736f;
		float a3 =  1.421413741f;
		float a4 = -1.453152027f;
		float a5 =  1.061405429f;
		float p  =  0.3275911f;
		
		int sign = 1;
		if (x < 0) {
			sign = -1;
		}
		x = Mathf.Abs(x);
		
		// A&S formula 7.1.26
		float t = 1.0f/(1.0f + p*x);
		float y = 1.0f - (((((a5*t + a4)*t) + a3)*t + a2)*t + a1)*t*Mathf.Exp(-x*x);
		return sign*y;
	}
	
	private static float Phi(float x) {
		// Standard normal cumulative distribution via erf(x/√2).
		return 0.5f * (1.0f + Erf(x/Mathf.Sqrt(2.0f)));
	}
	
	private static float Gauss(float x, float mean, float sd) {
		// Normal probability density at x for the given mean and sd.
		return Mathf.Exp(Mathf.Pow((x - mean) / (sd), 2)*(-0.5f)) / (sd*Mathf.Sqrt(2f*Mathf.PI));
	}
	
	public static Color GetBarColor(float ZValue) {
		
		// Each bound belongs to the band above it: z exactly -2 is light red and z exactly 0 is
		// light green.
		if (ZValue < -2f) {
			return new Color32(0xFF, 0x00, 0x00, 0xFF); // red
		}
		else if (ZValue < -1.5f) {
			return new Color32(0xFF, 0x7F, 0x7F, 0xFF); // light red
		}
		else if (ZValue < -1f) {
			return new Color32(0xD9, 0xD9, 0x00, 0xFF); // yellow
		}
		else if (ZValue < 0f) {
			return new Color32(0x7F, 0xFF, 0x00, 0xFF); // orange/yellow-green
		}
		else if (ZValue < 1f) {
			return new Color32(0x00, 0xFF, 0x00, 0xFF); // light green
		}
		else if (ZValue < 2f) {
			return new Color32(0x00, 0xAF, 0x00, 0xFF); // middle green
		}
		else {
			return new Color32(0x00, 0x7F, 0x00, 0xFF); // dark green
		}
	}
	
	public static string GetTextColor(float ZValue) {
		Color32 col = GetBarColor(ZValue);
		
		// Six hex digits RRGGBB with no leading '#', e.g. z = -3 gives "FF0000".
		return string.Format("{0:X2}{1:X2}{2:X2}", col.r, col.g, col.b);
	}
	
	public static string GetTextColorFromPercentileRank(float PercentileRank) {
		float zVal;
		
		// Each rank band picks a z inside the matching GetBarColor band, e.g. rank 0.1 maps to
		// -1.1, which is yellow.
		if (PercentileRank < 0.023f) {
			zVal = -2.1f;
		}
		else if (PercentileRank < 0.067f) {
			zVal = -1.6f;
		}
		else if (PercentileRank < 0.159f) {
			zVal = -1.1f;
		}
		else if (PercentileRank < 0.500f) {
			zVal = -0.1f;
		}
		else if (PercentileRank < 0.841f) {
			zVal = 0.9f;
		}
		else if (PercentileRank < 0.977f) {
			zVal = 1.9f;
		}
		else {
			 zVal = 2.1f;
		}
		
		return GetTextColor(zVal);
	}
	
	public static void HAStatisticsTest() {
		List<float> values = new List<float>();
		
		values.Add(1f);
		values.Add(2f);
		values.Add(2f);
		values.Add(3f);
		values.Add(3f);
		values.Add(3f);
		values.Add(4f);
		values.Add(4f);
		values.Add(4f);
		values.Add(4f);
		values.Add(5f);
		values.Add(5f);
		values.Add(5f);
		values.Add(5f);
		values.Add(5f);
		values.Add(6f);
		values.Add(6f);
		values.Add(6f);
		values.Add(6f);
		values.Add(7f);
		values.Add(7f);
		values.Add(7f);
		values.Add(8f);
		values.Add(8f);
		values.Add(9f);
		List<float> values2 = values;
		
		List<float> v = values2;
		v.Clear();
		float mean = 321.0f;
		float sd = 55.5f;
		
		float d = 0.1f;
		
		float min = mean - 3f*sd;
		float max = mean + 3f*sd;
		
		// Steps by 0.1 across mean ± 3 sd and adds each step's value round(density × 1000) times.
		for (float i = min; i <= max; i += d) {
			// Uses the midpoint of the step. Near the peak the density is about 0.0072, giving 7
			// copies; at ±3 sd it rounds to 0.
			int n = Mathf.RoundToInt(Gauss(i + d*0.5f, mean, sd) * 1000);
			
			for (int j = 0; j < n; j++) {
				v.Add(i);
			}
		}
		
		float q0 = Quartile(v, 0.0f);
		float q1 = Quartile(v, 0.25f);
		float q2 = Quartile(v, 0.5f);
		float q3 = Quartile(v, 0.75f);
		float q4 = Quartile(v, 1f);
		
		float vMean = Mean(v);
		float vSd = StandardDeviation(v);
		float vSd2 = QuartilStandardDeviation(v);
		
		Debug.Log(string.Format("q0: {0}, q1: {1}, q2: {2}, q3: {3}, q4: {4}, mean: {5}, sd: {6}, qsd: {7}", q0, q1, q2, q3, q4, vMean, vSd, vSd2));
		
		// Logs the rank of 20 evenly spaced values from min upward, using the sample's own mean
		// and sd.
		for (int i = 0; i < 20; i++) {
			float val = min + (max-min)*i/20;
			float pr = RecentileRank(val, vMean, vSd);
			
			Debug.Log(string.Format("val: {0}, pr: {1}", val, pr));
		}
	}

}
