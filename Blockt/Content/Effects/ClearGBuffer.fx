// Resets the G-buffer: black with no specular, and "nothing drawn" (depth 1) in the normal/depth.
@vertex
attribute vec4 position;
void main()
{
    gl_Position = position;
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
@pixel
void main()
{
    gl_FragData[0] = vec4(0.0, 0.0, 0.0, 0.0);
    gl_FragData[1] = vec4(0.5, 0.5, 1.0, 1.0);
}
