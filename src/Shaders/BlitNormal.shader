Shader "Unlit/Blit (Normal)"
{
    Properties
    {
        _MainTex ("Texture", 2D) = "bump" {}
    }

    SubShader
    {
        Cull Off
        ZWrite Off
        ZTest Always

        Pass
        {
            CGPROGRAM
            #pragma vertex vert_img
            #pragma fragment frag
            #include "UnityCG.cginc"

            sampler2D _MainTex;

            // Copies the source with its green channel flipped.
            fixed4 frag (v2f_img i) : SV_Target
            {
                fixed4 color = tex2D(_MainTex, i.uv);
                color.g = 1 - color.g;
                return color;
            }
            ENDCG
        }
    }
}
