/// <summary>
/// Values 0 to 14 are implicit and follow declaration order, so inserting a member renumbers all
/// the later ones.
/// </summary>
public enum PhysicalT
{
    Axle,       // Axle connectivity
    Ball,        // Ball connectivity
    Hole,        // Hole connectivity
    Stud,        // Stud connectivity
    Fixed,       // Fixed connectivity
    Gear,        // Gear connectivity
    Hinge,       // Hinge connectivity
    Rail,        // Rail connectivity
    Slider,      // Slider connectivity
    ColliderBox,   // Box shaped collider
    BoundingAABB,        // AABB bounding volume
    Comment,
    Import,
    ColliderSphere,  // Sphere shaped collider
    ColliderCylinder,  // Cylinder shaped collider

    /// <summary>
    /// Explicit values sit outside 0 to 14 so they never collide with the implicit members.
    /// </summary>
    Collider = 100,
    Connectivity = 200,

    /// <summary>
    /// These hole variants take explicit values 20 to 23, apart from the plain Hole member.
    /// </summary>
    Hole_Brick = 20,             // Hole of brick
    Hole_Plate = 21,             // Hole of plate
    Hole_TechPinSocket = 22,     // Hole of tech pin socket
    Hole_Bar = 23,               // Hole of bar
}

/// <summary>
/// Values are explicit and non-contiguous, so casts from stored numbers must use these exact
/// numbers.
/// </summary>
public enum AxleT
{
    TechnicPinSocket = 2,
    TechnicPin = 3,
    TechnicPinWOHole = 5,
    AxleSocket = 6,
    Axle = 7,
    AxleWithGuard = 9,
    RoundHole = 10,
    BarForRoundHole = 11,
    Clip = 12,
    Bar = 13,
    PinSocket = 14,
    BarWithPinSocket = 15,
    Pin = 17
}

public enum TestResult
{
    None,
    Success,
    Fail
}

public enum HoleTypeT
{
    Brick,
    Plate,
    TechPinSocket,
    Bar
}
