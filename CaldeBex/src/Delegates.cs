// Handlers marshalled onto the form's thread with Invoke.
public delegate void LensDetectDelegate();
public delegate void DeviceDisconnectedDelegate();
public delegate void GenericVoidDelegate();
