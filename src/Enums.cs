namespace RevitPOVPlugIn
{
    /// <summary>
    /// Zero marks an unrecognised format, so a default-initialised value never passes as a real
    /// version.
    /// </summary>
    enum POVVersion
    {
        notValid = 0,
        version1 = 1,
        version2 = 2,
        version3 = 3,
        version4 = 4,
        GeneralModel = version1,
        BelviLix2 = version2,
        BelviLix3 = version3
    }

    /// <summary>
    /// Provision versions that are joined to a pipe: pipe collars are version 3 families.
    /// </summary>
    enum POVJointsVersions
    {
        PipeCollar = POVVersion.version3
    }

    /// <summary>
    /// Status ids of the .xsr STATUS column; the valid ones lie between StatusNone and StatusDummy.
    /// </summary>
    enum EPOVStatus
    {
        StatusNone = 0,
        StatusOk = 1,
        StatusToTransfer = 2,
        StatusCreated = 3,
        StatusModified = 4,
        StatusToDelete = 5,
        StatusDummy = 6
    }

    /// <summary>
    /// How a settings column finds its value: fixed table data, a built-in, project or shared
    /// parameter (the Id of a column's item).
    /// </summary>
    enum EnumParamterType
    {
        byData = 0,
        byBuiltIn = 1,
        byProject = 2,
        bySharedGuid = 3
    }
    enum ParameterDefType
    {
        none = 0,
        Internal = 1, //Project parameters are logged as ParameterDefType.User and not as ParameterDefType.Shared
        User = 2,
        Shared = 3
    }

    //Change only when needed - order in enum same as indexes for poTable.Rows[i].ItemArray[index] to avoid errors
    enum PovTableColumns
    {
        POVID = 0,
        Owner = 1,
        Level = 2,

        Status = 3,
        Comments = 4,

        Size = 5,
        Host = 6,
        Coordinates = 7,
        Width = 8,
        Radius = 9,
        Length = 10,
        Height = 11,
        /// <summary>
        /// Stored as a number rather than a bool: 0 means round, 1 means rectangular.
        /// </summary>
        IsRectangular = 12, //0 = Round POV, 1 = Rectangular POV

        LocX = 13,
        LocY = 14,
        LocZ = 15,
        Rotation = 16,
        VRotation = 17,

        DocName = 18,
        DummyID = 19,
        VoidID = 20,
        IsPOVEditable = 21,
        IsHostEditable = 22,

        POV_Normal_X = 23,
        POV_Normal_Y = 24,
        POV_Normal_Z = 25,
        POV_Front_Dir = 26,
        POV_Version = 27,

        POV_HandOrientationX = 28,
        POV_HandOrientationY = 29,
        POV_HandOrientationZ = 30,

        POV_FacingOrientationX = 31,
        POV_FacingOrientationY = 32,
        POV_FacingOrientationZ = 33,

        POV_ErrorOrWarnings = 34,
        HostElementID = 35,
        POVUID = 36,
        VoidUID = 37,

        MC_Bottom_Elevation_d = 38,
        MC_Bottom_Elevation_abs_d = 39,
        MC_Installation_Elevation_d = 40,
        MC_Installation_Elevation_abs_d = 41,
        MC_Top_Elevation_d = 42,
        MC_Top_Elevation_abs_d = 43,

        VoidDocName = 44,
        POV_AdditionalLength = 45,
        IsVoidEditable = 46,

        MC_Provision_Type = 47,//string

        MC_Provision_Host = 48,//string "DN", "Schwert", "Kragen"

        MC_Fire_Rating = 49,
        ActionButton = 50
    }

    /// <summary>
    /// Column indexes of the status table; these overlap the opening table only up to Coordinates,
    /// from DocName on the numbers differ.
    /// </summary>
    enum XsrTableColumns
    {
        POVID = 0,
        Owner = 1,
        Level = 2,

        Status = 3,
        Comments = 4,

        Size = 5,
        Host = 6,
        Coordinates = 7,
        DocName = 8,
        VoidID = 9,

        POV_ErrorOrWarnings = 10,
        POVUID = 11,
        StatusID = 12
    }
}
