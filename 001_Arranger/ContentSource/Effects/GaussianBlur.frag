// Effects/GaussianBlur, technique GaussianBlur: the sum of the samples of colorMapTexture
// at texCoord + offsets[i], each times weights[i]. KERNEL_SIZE = 2 * 7 + 1, so radius 7 at most;
// the entries a smaller radius leaves unset stay 0 and add nothing.
#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

#define KERNEL_SIZE 15
uniform vec4 ps_uniforms_vec4[30];
#define weights(i) ps_uniforms_vec4[i].x
#define offsets(i) ps_uniforms_vec4[KERNEL_SIZE + i].xy
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec4 color = vec4(0.0);
    for (int i = 0; i < KERNEL_SIZE; i++)
    {
        color += texture2D(ps_s0, vTexCoord0.xy + offsets(i)) * weights(i);
    }
    gl_FragColor = color * vFrontColor;
}
