// Stand-in for the Toys NFC SDK's ToyType: the toy kinds a scan can report (jump, cast, dance keep 27..29, which the game's arithmetic relies on).
namespace Toys
{
    public enum ToyType
    {
        undefined = 0, UNKNOWN = 0, Unknown = 0, unknown = 0,
        kodu = 1, bee = 2, pup = 3, friend4 = 4, friend5 = 5, friend6 = 6, badamuna = 7, batty = 8, ToyTodd = 9, joker = 10,
        umbrella = 11, cannon = 12, hook = 13, glasses = 14, net = 15, bell = 16, controller = 17, detector = 18, glider = 19,
        kite = 20, lantern = 21, parasol = 22, phone = 23, radar = 24, radio = 25, sandwich = 26,
        jump = 27, cast = 28, dance = 29,
        trumpet = 30, wand = 31, whistle = 32, anchor = 33, balloon = 34, bomb = 35, diving = 36, hammer = 37, plunger = 38, crane = 39,
        badamunaToy = 40, badamunaController = 41, badamunaMinigame = 42, CONTAINER = 43, DISK = 44, EXTRA_ACTION = 45,
        LETTER_A = 46, LETTER_B = 47, LETTER_C = 48, LETTER_D = 49, LETTER_E = 50, LETTER_F = 51, LETTER_G = 52, LETTER_H = 53,
        LETTER_I = 54, LETTER_J = 55, LETTER_K = 56, LETTER_L = 57, LETTER_M = 58, LETTER_N = 59, LETTER_O = 60, LETTER_P = 61,
        LETTER_Q = 62, LETTER_R = 63, LETTER_S = 64, LETTER_T = 65, LETTER_U = 66, LETTER_V = 67, LETTER_W = 68, LETTER_X = 69,
        LETTER_Y = 70, LETTER_Z = 71
    }
}
