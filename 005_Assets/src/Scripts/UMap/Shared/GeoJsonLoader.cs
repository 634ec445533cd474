/// <summary>
/// Feature kinds from map data, each numbered with a distinct power of two so several can be
/// combined bitwise.
/// </summary>
public enum WaterwayKind { river=1, canal=2, stream=4, stream_intermittent=8, drain=16, ditch=32 }
/// <summary>
/// There is no zero member, so default(LandCoverClass) matches no name; wood|park is 16512.
/// </summary>
public enum LandCoverClass { aboriginal_lands=1, agriculture=2, airport=4, cemetery=8, glacier=16, grass=32, hospital=64, park=128, piste=256, pitch=512, rock=1024, sand=2048, school=4096, scrub=8192, wood=16384, facility=32768 }
/// <summary>
/// A mask holding both national_park and wetland has the value 3.
/// </summary>
public enum ProtectedAreaKind { national_park=1, wetland=2, wetland_noveg=4 }
