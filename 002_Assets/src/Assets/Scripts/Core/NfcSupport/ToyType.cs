using UnityEngine;

// mapping table of toy ids to packaged ids
public enum OldToyType
{
    /// <summary>
    /// UNDEFINED is 0, the default of an unset OldToyType. All values are implicit and sequential,
    /// so inserting or reordering a member shifts the number of every member after it.
    /// </summary>
    UNDEFINED,

    // original package
    ABBY,
    RALLANOR,
    CURLY,
    JESS,
    MIMI,
    PUNK,

    // farm package
    BALL,
    PIG,
    COW,
    HORSE,
    SHEEP,
    CHICKEN,
    RABBIT,
    DOG,
    CAT,
    FISH,
    FROG,
    BIRD,
    BUTTERFLY,
    TRACTOR,
    DUCK,
    DUCKLING,

    // proto package
    FOOD,
    BED,

    // letters package
    LETTER_A,
    LETTER_B,
    LETTER_C,
    LETTER_D,
    LETTER_E,
    LETTER_F,
    LETTER_G,
    LETTER_H,
    LETTER_I,
    LETTER_J,
    LETTER_K,
    LETTER_L,
    LETTER_M,
    LETTER_N,
    LETTER_O,
    LETTER_P,
    LETTER_Q,
    LETTER_R,
    LETTER_S,
    LETTER_T,
    LETTER_U,
    LETTER_V,
    LETTER_W,
    LETTER_X,
    LETTER_Y,
    LETTER_Z,
    LETTER_ALL,

	// action pack languages
	ACTION_0,
	ACTION_1,
	ACTION_2,
	ACTION_3,
	ACTION_4,
	
	// custom languages
	TIAOTIAO,
    BENGBENG,
};
