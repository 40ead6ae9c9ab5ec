// Effects/refraction: MainSampler displaced by DisplacementSampler, which is read at
// texCoord * DisplacementTexScale + DisplacementScroll (wrapping). Its red and green channels,
// centred on 0.5, shift the picture by up to 0.1 * DisplacementIntensity of its size.
#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

uniform vec4 ps_uniforms_vec4[3];
#define DisplacementScroll ps_uniforms_vec4[0].xy
#define DisplacementIntensity ps_uniforms_vec4[1].x
#define DisplacementTexScale ps_uniforms_vec4[2].x
uniform sampler2D ps_s0;
uniform sampler2D ps_s1;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec2 displacement = texture2D(ps_s1, vTexCoord0.xy * DisplacementTexScale + DisplacementScroll).xy;
    vec2 uv = vTexCoord0.xy + (displacement - 0.5) * 0.2 * DisplacementIntensity;
    gl_FragColor = texture2D(ps_s0, uv) * vFrontColor;
}
