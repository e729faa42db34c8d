// The sprite's colour, dimmed and pulsing with GraphicsTime.
uniform vec4 ps_uniforms_vec4[1];
varying vec4 vFrontColor;

void main()
{
    gl_FragColor = vec4(vFrontColor.rgb * (0.2 + 0.1 * sin(ps_uniforms_vec4[0].x)), vFrontColor.a);
}
