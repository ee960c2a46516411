namespace Studio.Connectivity
{
    /// <summary>
    /// The kind of a connectivity. Axle to Slider keep the numbers of the same PhysicalT members, so
    /// a parsed ConnType casts straight to this type.
    /// </summary>
    public enum ConnectivityType
    {
        Axle,
        Ball,
        Hole,
        Stud,
        Fixed,
        Gear,
        Hinge,
        Rail,
        Slider,
        Pin = 20,
        AxleConnector,
        BallSocket,
        Cylinder,
        HydraulicUnit,
        Hose,
        Pair,
        FacePlate,
        TubeConnectivity,
        AxleHoleConnectivity,
        IndentConnect,
        BendConnectivity,
        Connecting,
        ConnectingPoint,
        RotateType,
        SingleClutchPower,
        ExtendingSingleClutchPower,
        PointConnectorStud,
        Connectivity_Custom_Rotatable,
        Outer_No_Snap
    }

    /// <summary>
    /// The kind of a collider, numbered as the collider members of PhysicalT.
    /// </summary>
    public enum ColliderType
    {
        Box = PhysicalT.ColliderBox,
        Sphere = PhysicalT.ColliderSphere,
        Cylinder = PhysicalT.ColliderCylinder
    }

    /// <summary>
    /// The subtype of an axle. Axle and Pin keep their AxleT numbers; the others have none there.
    /// </summary>
    public enum AxleType
    {
        Axle = AxleT.Axle,
        Pin = AxleT.Pin,
        Axle1 = 20,
        Axle11,
        Axle21,
        Axle1AndHoleW,
        Axle2AndHoleW,
        AxleDouble,
        Bar2,
        Bar3,
        Bar4,
        BeamHoles,
        VanesHalfPin,
        Hose3mm,
        HoseStudL
    }
}
