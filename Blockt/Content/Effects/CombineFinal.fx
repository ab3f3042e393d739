// The final image: the G-buffer colour multiplied by the light gathered in the light map.
@param Texture2D colorMap point
@param Texture2D lightMap point
@param Vector2 halfPixel
@vertex
attribute vec4 position;
attribute vec2 texCoord;
varying vec2 vTexCoord;
void main()
{
    gl_Position = position;
    vTexCoord = texCoord;
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
@pixel
varying vec2 vTexCoord;
void main()
{
    vec3 colour = texture2D(colorMap, vTexCoord).rgb;
    vec3 light = texture2D(lightMap, vTexCoord).rgb;
    gl_FragColor = vec4(colour * light, 1.0);
}
