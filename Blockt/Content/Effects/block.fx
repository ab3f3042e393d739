// The block models' effect: writes the G-buffer. Target 0 takes the colour, with the specular
// intensity in alpha; target 1 the view-space normal and the depth. whiteness brightens the mesh.
@param Matrix World
@param Matrix View
@param Matrix Projection
@param Texture2D Texture
@param Texture2D NormalMap
@param Single SpecularIntensity
@param Single whiteness
@vertex
attribute vec4 position;
attribute vec3 normal;
attribute vec2 texCoord;
varying vec3 vNormal;
varying vec2 vTexCoord;
varying float vDepth;
void main()
{
    vec4 viewPosition = position * World * View;
    vNormal = (vec4(normal, 0.0) * World * View).xyz;
    vTexCoord = texCoord;
    vDepth = -viewPosition.z / 100.0;
    gl_Position = viewPosition * Projection;
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
@pixel
varying vec3 vNormal;
varying vec2 vTexCoord;
varying float vDepth;
void main()
{
    // A flat normal map (0.5, 0.5, 1) leaves the surface normal as it is.
    vec3 normal = normalize(normalize(vNormal) + texture2D(NormalMap, vTexCoord).xyz * 2.0 - vec3(1.0, 1.0, 2.0));
    vec3 colour = min(texture2D(Texture, vTexCoord).rgb + vec3(whiteness), 1.0);
    float depth = clamp(vDepth, 0.0, 0.999);
    float high = floor(depth * 255.0) / 255.0;
    gl_FragData[0] = vec4(colour, SpecularIntensity);
    gl_FragData[1] = vec4(normal.xy * 0.5 + 0.5, high, (depth - high) * 255.0);
}
