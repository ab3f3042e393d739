// One point light, drawn as a sphere of its radius: lights the G-buffer pixels it covers, fading
// to nothing at the radius. Alpha stays 0, so the lights add up.
@param Matrix World
@param Matrix View
@param Matrix Projection
@param Texture2D colorMap point
@param Texture2D normalDepthMap point
@param Vector3 lightPosition
@param Vector3 Color
@param Single lightRadius
@param Single lightIntensity
@param Vector3 cameraPosition
@param Matrix InvertProjection
@param Vector2 halfPixel
@vertex
attribute vec4 position;
varying vec4 vClip;
void main()
{
    vClip = position * World * View * Projection;
    gl_Position = vClip;
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
@pixel
varying vec4 vClip;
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
    vec2 screen = vClip.xy / vClip.w;
    vec4 normalDepth = texture2D(normalDepthMap, vec2(screen.x * 0.5 + 0.5, 0.5 - screen.y * 0.5));
    float depth = DecodeDepth(normalDepth);
    if (depth >= 1.0)
        discard;
    vec3 toLight = lightPosition - ViewPosition(screen, depth);
    float attenuation = clamp(1.0 - length(toLight) / lightRadius, 0.0, 1.0);
    float diffuse = max(dot(DecodeNormal(normalDepth), normalize(toLight)), 0.0);
    gl_FragColor = vec4(Color * diffuse * attenuation * lightIntensity, 0.0);
}
