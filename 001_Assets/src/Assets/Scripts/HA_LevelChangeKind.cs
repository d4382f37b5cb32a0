// What a finished level run changed; the training scenes index their message markers with (int) of it.
public enum HA_LevelChangeKind
{
    lckStay = 0,
    lckStarUp = 1,
    lckStarDown = 2,
    lckLevelUpNum = 3,
    lckLevelUpImg = 4,
    lckLevelDown = 5,
    lckDiffUp = 6,
    lckDiffDown = 7,
    lckMaxReached = 8,
    lckMinReached = 9,
    lckLevelWithTimelimit = 10,
    lckTimelimitTooSlow = 11
}
