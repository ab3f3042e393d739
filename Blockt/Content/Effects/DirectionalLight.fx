// One directional light over the whole screen, from the G-buffer. Alpha stays 0, so under the
// renderer's (premultiplied) alpha blend the lights add up. Where nothing was drawn (the sky),
// the light passes through at full strength.
@param Texture2D colorMap point
@param Texture2D normalDepthMap point
@param Vector3 lightDirection
@param Vector3 Color
@param Vector3 cameraPosition
@param Matrix InvertProjection
@param Vector2 halfPixel
@param Bool drawSpecular
@vertex
attribute vec4 position;
attribute vec2 texCoord;
varying vec2 vTexCoord;
varying vec2 vScreen;
void main()
{
    gl_Position = position;
    vScreen = position.xy;
    vTexCoord = texCoord;
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
@pixel
varying vec2 vTexCoord;
varying vec2 vScreen;
// The G-buffer keeps the view-space normal in xy (z faces the camera) and the linear depth,
// divided by the far plane, split over z and w; 1 or more means nothing was drawn there.
vec3 DecodeNormal(vec4 normalDepth)
{
    vec2 xy = normalDepth.xy * 2.0 - 1.0;
    return vec3(xy, sqrt(max(0.0, 1.0 - dot(xy, xy))));
}
float DecodeDepth(vec4 normalDepth)
{
    return normalDepth.z + normalDepth.w / 255.0;
}
// The view-space position under a screen point (in -1..1) at the given depth.
vec3 ViewPosition(vec2 screen, float depth)
{
    vec4 farPoint = vec4(screen, 1.0, 1.0) * InvertProjection;
    return farPoint.xyz / farPoint.w * depth;
}
void main()
{
    vec4 normalDepth = texture2D(normalDepthMap, vTexCoord);
    float depth = DecodeDepth(normalDepth);
    if (depth >= 1.0)
    {
        gl_FragColor = vec4(Color, 0.0);
        return;
    }
    vec3 normal = DecodeNormal(normalDepth);
    vec3 toLight = -normalize(lightDirection);
    vec3 light = Color * max(dot(normal, toLight), 0.0);
    if (drawSpecular)
    {
        vec3 toEye = -normalize(ViewPosition(vScreen, depth));
        float specular = pow(max(dot(reflect(-toLight, normal), toEye), 0.0), 32.0);
        light += Color * specular * texture2D(colorMap, vTexCoord).a;
    }
    gl_FragColor = vec4(light, 0.0);
}
