/*
 * Plots five kill/death ratios as slider nodes around a middle reference value and joins them with
 * two line renderers, one for segments above the middle and one for segments below. Graph finds
 * the extremes, derives slider bounds so both sides of the middle share one scale, sets each
 * slider's value and color, and then rebuilds the line points from the slider positions. The
 * sliders array needs at least five entries.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using SBM;
using Source.Core.Util;

namespace Source.Game.UI.Menus.Profile
{
	/// <summary>
	/// Kill/Death ratio graph for the profile screen
	/// </summary>
	public class KillDeathGraph : SBMBehaviour
	{
		[SerializeField] private Slider[] _graphNodeSliders = null;
		[SerializeField] private UILineRenderer _positiveLine = null;
		[SerializeField] private UILineRenderer _negativeLine = null;

		protected override void Awake()
		{

		}

		public void Graph(float middleLineKDR, Color positiveColor, Color negativeColor, float killDeath1, float killDeath2, float killDeath3, float killDeath4, float killDeath5)
		{
			float highestKDR = Mathf.Max(killDeath1, Mathf.Max(killDeath2, Mathf.Max(killDeath3, Mathf.Max(killDeath4, killDeath5))));
			float lowestKDR = Mathf.Min(killDeath1, Mathf.Min(killDeath2, Mathf.Min(killDeath3, Mathf.Min(killDeath4, killDeath5))));


			CalculateSliderBounds(lowestKDR, middleLineKDR, highestKDR, out float sliderMinValue, out float sliderMaxValue);



			// The inputs are placed in reverse order: killDeath5 goes on the first slider and
			// killDeath1 on the last.
			GraphNode(_graphNodeSliders[0], positiveColor, negativeColor, sliderMinValue, sliderMaxValue, killDeath5, lowestKDR, middleLineKDR, highestKDR);
			GraphNode(_graphNodeSliders[1], positiveColor, negativeColor, sliderMinValue, sliderMaxValue, killDeath4, lowestKDR, middleLineKDR, highestKDR);
			GraphNode(_graphNodeSliders[2], positiveColor, negativeColor, sliderMinValue, sliderMaxValue, killDeath3, lowestKDR, middleLineKDR, highestKDR);
			GraphNode(_graphNodeSliders[3], positiveColor, negativeColor, sliderMinValue, sliderMaxValue, killDeath2, lowestKDR, middleLineKDR, highestKDR);
			GraphNode(_graphNodeSliders[4], positiveColor, negativeColor, sliderMinValue, sliderMaxValue, killDeath1, lowestKDR, middleLineKDR, highestKDR);

			_positiveLine.color = positiveColor;
			_negativeLine.color = negativeColor;

			GraphLines(_positiveLine, _negativeLine, _graphNodeSliders);
		}

		/// <summary>
		/// Nodes at or above the middle line get the positive color and are remapped from the
		/// middle-to-highest range onto 0 to sliderMaxValue. Nodes below it get the negative color
		/// and the range sliderMinValue to 0.
		/// </summary>
		static void GraphNode(Slider slider, Color positiveColor, Color negativeColor, float sliderMinValue, float sliderMaxValue, float graphedKDR, float lowestKDR, float middleLineKDR, float highestKDR)
		{
			if (graphedKDR >= middleLineKDR)
			{
				slider.targetGraphic.color = positiveColor;

				// When the highest ratio equals the middle, the remap range is empty, so the node
				// sits on the line. The lower branch needs no such check, because a value below
				// the middle means the lowest value is below it too.
				if (Mathf.Abs(middleLineKDR - highestKDR) < 0.001f)
				{
					slider.value = 0f;
				}
				else
				{
					slider.value = MathUtility.RemapNumber(graphedKDR, middleLineKDR, highestKDR, 0f, sliderMaxValue);
				}
			}
			else
			{
				slider.targetGraphic.color = negativeColor;
				slider.value = MathUtility.RemapNumber(graphedKDR, lowestKDR, middleLineKDR, sliderMinValue, 0f);
			}
		}

		/// <summary>
		/// Keeps both sides of the middle on the same scale by shrinking the side with the smaller
		/// deviation. Example: middle 1, highest 3 and lowest 0.5 give diffs of 2 and 0.5, so min
		/// becomes -1 * (0.5 / 2) = -0.25 and max stays 1.
		/// </summary>
		static void CalculateSliderBounds(float lowestKDR, float middleLineKDR, float highestKDR, out float sliderMinValue, out float sliderMaxValue)
		{
			float highestDiff = Mathf.Abs(middleLineKDR - highestKDR);
			float lowestDiff = Mathf.Abs(middleLineKDR - lowestKDR);

			sliderMinValue = -1;
			sliderMaxValue = 1;

			// if the lowest and middle KDR are the same, or if the highest and middle values are the same,
			// the values are either all 0's for new accounts where division becomes NaN

			if (lowestDiff.IsZero() == false && highestDiff.IsZero() == false)
			{
				// If the highest value deviates more than the lowest value, we need
				// to make sure the graph is still symmetrical by altering the min value
				if (highestDiff > lowestDiff)
				{
					sliderMinValue = sliderMinValue * (lowestDiff / highestDiff);
				}

				// If the lowest value deviates more than the highest value, we need
				// to make sure the graph is still symmetrical by altering the max value
				else if (lowestDiff > highestDiff)
				{
					sliderMaxValue = sliderMaxValue * (highestDiff / lowestDiff);
				}
			}

		}

		/// <summary>
		/// Builds one segment for each neighboring pair of nodes, and each segment takes two
		/// consecutive points. A segment goes to the positive line when its end node's value is 0
		/// or more, and to the negative line otherwise.
		/// </summary>
		static void GraphLines(UILineRenderer positiveLine, UILineRenderer negativeLine, Slider[] graphNodeSliders)
		{
			int sliderCount = graphNodeSliders.Length - 1;
			CountPositiveAndNegativeSegments(graphNodeSliders, out int positiveLineSegmentCount, out int negativeLineSegmentCount);

			PrepareLineRendererArray(ref positiveLine.m_points, positiveLineSegmentCount * 2);
			PrepareLineRendererArray(ref negativeLine.m_points, negativeLineSegmentCount * 2);

            int positiveIndex = 0;
            int negativeIndex = 0;
			for (int i = 0; i < sliderCount; i++)
			{
				Slider slider = graphNodeSliders[i + 1];

				Vector2 p1 = GetNodePosition(graphNodeSliders[i]);
				Vector2 p2 = GetNodePosition(slider);

				TrimLineSegment(ref p1, ref p2, 15f);

				if (slider.value >= 0)
				{
					positiveLine.m_points[positiveIndex * 2] = p1;
					positiveLine.m_points[positiveIndex * 2 + 1] = p2;
					positiveIndex++;
				}
				else
				{
					negativeLine.m_points[negativeIndex * 2] = p1;
					negativeLine.m_points[negativeIndex * 2 + 1] = p2;
					negativeIndex++;
				}
			}

			positiveLine.SetAllDirty();
			negativeLine.SetAllDirty();
		}

		/// <summary>
		/// Reallocates only when the array is missing or too short; otherwise it zeroes the unused
		/// tail so stale points from an earlier graph do not remain.
		/// </summary>
		static void PrepareLineRendererArray(ref Vector2[] array, int size)
		{
			if (array == null || array.Length < size)
			{
				array = new Vector2[size];
			}
			else
			{
				for (int i = size; i < array.Length; i++)
					array[i] = Vector2.zero;
			}
		}

		static void CountPositiveAndNegativeSegments(Slider[] sliders, out int positiveLineSegmentCount, out int negativeLineSegmentCount)
		{
			negativeLineSegmentCount = 0;
            positiveLineSegmentCount = 0;
            int sliderCount = sliders.Length - 1;

			for (int i = 0; i < sliderCount; i++)
			{
				Slider slider = sliders[i + 1];

				if (slider.value >= 0)
                    positiveLineSegmentCount++;
                else
                    negativeLineSegmentCount++;
			}
		}

		/// <summary>
		/// x comes from the node's anchored position, and y scales half the slider's height by its
		/// value; for example, height 200 with value 0.5 gives y 50, and value -1 gives -100.
		/// </summary>
		static Vector2 GetNodePosition(Slider nodeSlider)
		{
			Vector2 position;

			RectTransform rectTran = (RectTransform)nodeSlider.transform;
			position.x = rectTran.anchoredPosition.x;
			position.y = rectTran.sizeDelta.y * 0.5f * nodeSlider.value;

			return position;
		}

		/// <summary>
		/// Pulls both ends toward each other by half of trimAmount each, so with 15 a segment 100
		/// long becomes 85. Points that coincide normalize to a zero vector and are left unchanged.
		/// </summary>
		static void TrimLineSegment(ref Vector2 startPoint, ref Vector2 endPoint, float trimAmount)
		{
			Vector2 dir;

			dir.x = endPoint.x - startPoint.x;
			dir.y = endPoint.y - startPoint.y;

			dir = dir.normalized;

			float xTrim = dir.x * trimAmount * 0.5f;
			float yTrim = dir.y * trimAmount * 0.5f;

			startPoint.x += xTrim;
			startPoint.y += yTrim;

			endPoint.x -= xTrim;
			endPoint.y -= yTrim;
		}
	}
}
