/*
 * A player state whose start and end hooks do nothing.
 */
using RenvoVex;

public class FarmPlayerEmpty : PlayerState
{
    public FarmPlayerEmpty()
    {

    }

    protected override void Begin()
    {

    }

    protected override void End()
    {
       
    }

}
