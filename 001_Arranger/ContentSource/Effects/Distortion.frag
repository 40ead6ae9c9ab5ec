// Effects/Distortion: the picture drawn through a wave that moves with fTimer (seconds).
// Pixel shader only; SpriteBatch's own vertex shader feeds vFrontColor and vTexCoord0.
#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

uniform vec4 ps_uniforms_vec4[1];
#define fTimer ps_uniforms_vec4[0].x
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec2 uv = vTexCoord0.xy;
    uv.x += sin(fTimer * 2.0 + uv.y * 20.0) * 0.01;
    uv.y += cos(fTimer * 1.5 + uv.x * 16.0) * 0.01;
    gl_FragColor = texture2D(ps_s0, uv) * vFrontColor;
}
