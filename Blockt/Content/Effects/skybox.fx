// The sky: a sphere around the camera that samples its cube map in the direction from the camera.
// It goes into the G-buffer marked as "nothing drawn", so the lights leave its colour as it is.
@param Matrix World
@param Matrix View
@param Matrix Projection
@param TextureCube SkyBoxTexture
@param Vector3 CameraPosition
@vertex
attribute vec4 position;
varying vec3 vDirection;
void main()
{
    vec4 worldPosition = position * World;
    vDirection = worldPosition.xyz - CameraPosition;
    gl_Position = worldPosition * View * Projection;
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
@pixel
varying vec3 vDirection;
void main()
{
    gl_FragData[0] = vec4(textureCube(SkyBoxTexture, normalize(vDirection)).rgb, 0.0);
    gl_FragData[1] = vec4(0.5, 0.5, 1.0, 1.0);
}
