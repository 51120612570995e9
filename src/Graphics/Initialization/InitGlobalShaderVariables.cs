/*
 * Sets shader globals shared by all materials. Awake enables the normal-map keyword and fills the
 * body-part, instance-color and light-color arrays with defaults. Initialize runs after
 * CustomColors is injected and uploads the two team colors.
 */
using UnityEngine;
using Source.Core.Util;
using SBM.DependencyInjection;

public class InitGlobalShaderVariables : MonoBehaviour, IInitialize
{
    private CustomColors _customColors;
    [Inject]
    public CustomColors CustomColors
    {
        get { return _customColors; }
        set { _customColors = value; }
    }    

    public void Initialize()
    {
        // Index 0 holds the red color and index 1 the blue. If injection left _customColors null,
        // this throws.
        Shader.SetGlobalVectorArray("_GlobalTeamColors", new Vector4[]
        {
        _customColors.RedNames,
        _customColors.BlueNames
        });
    }

    void Awake()
	{
        const int maxOldBodyCount = 32;
        // 32 × 3 = 96 floats, each set to 1.0 by the loop below.
        float[] bodyParts = new float[maxOldBodyCount * 3];
        for (int i = 0; i < bodyParts.Length; ++i)
        {
            bodyParts[i] = 1.0f;
        }

		Shader.EnableKeyword("_NORMALMAP");
		Shader.SetGlobalFloatArray("_BodyParts", bodyParts);
		Shader.SetGlobalVectorArray("_InstanceColors", new Vector4[8]);
        Shader.SetGlobalVectorArray("LightColors", new Vector4[]{ Color.black, Color.black, Color.black, Color.black, Color.black, Color.black, Color.black, Color.black, Color.black, Color.black, Color.black, Color.black, Color.black, Color.black, Color.black, Color.black, Color.black, Color.black});
    }
}
