using System;

namespace VPNShared.Annotations
{
    /// <summary>
    /// Custom aggregation of resharper annotations consumed by the tool
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Indicates that the marked parameter should be evaluated to true
        /// </summary>
        IS_TRUE = 0,

        /// <summary>
        /// Indicates that the marked parameter should be evaluated to false
        /// </summary>
        IS_FALSE = 1,

        /// <summary>
        /// Indicates that the marked parameter should be evaluated to null value
        /// </summary>
        IS_NULL = 2,

        /// <summary>
        /// Indicates that the marked parameter should be evaluated to not null value
        /// </summary>
        IS_NOT_NULL = 3,
    }

    /// <summary>
    /// Custom aggregation of resharper annotations consumed by the tool
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>
        /// Method does not use or modify content of the collection
        /// </summary>
        None = 0,

        /// <summary>
        /// Method only reads content of the collection but does not modify it
        /// </summary>
        Read = 1,

        /// <summary>
        /// Method can change content of the collection but does not add new elements
        /// </summary>
        ModifyExistingContent = 2,

        /// <summary>
        /// Method can add new elements to the collection
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4
    }

    /// <summary>
    /// Custom aggregation of resharper annotations consumed by the tool
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Indicates to resharper that the marked symbol should be used default
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        /// Indicates that reading from the symbol (field or property) will be considered as usage
        /// </summary>
        Access = 1,

        /// <summary>
        /// Indicates that writing from the symbol (field or property) will be considered as usage
        /// </summary>
        Assign = 2,

        /// <summary>
        /// Indicates to resarper that an object is created using following constructor signature -
        /// <c>new Fake.SimpleSample(int intValue, User userValue)</c>
        /// Constructors parameters could be decoreted with the any anotation from current namespace 
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        /// Indicates to resharper that an object can be created using any constructor with any arguments -
        /// <c>new Fake.SimpleSample() {intValue=0, userValue = null}</c>
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8
    }


    /// <summary>
    /// Custom aggregation of resharper annotations consumed by the tool
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Indicates to resharper itself 
        /// </summary>
        Default = Itself,

        /// <summary>
        /// Indicates to resharper itself 
        /// </summary>
        Itself = 1,

        /// <summary>
        /// Indicates to resharper that child members of the source object should be considered as used if the source
        /// object is used 
        /// </summary>
        Members = 2,

        /// <summary>
        /// Indicates to resharper that the source object should be considered as used when any child members of this 
        /// object is used.
        /// </summary>
        WithMembers = Itself | Members
    }
}
