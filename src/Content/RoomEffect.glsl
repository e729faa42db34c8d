// The sprite's colour, with a blue tint pulsing with GraphicsTime.
uniform vec4 ps_uniforms_vec4[1];
varying vec4 vFrontColor;

void main()
{
    gl_FragColor = vFrontColor + vec4(0.0, 0.0, 0.1 + 0.05 * sin(ps_uniforms_vec4[0].x), 0.0);
}
