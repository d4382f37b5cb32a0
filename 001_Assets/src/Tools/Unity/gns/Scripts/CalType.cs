namespace TimeItCalendar
{
    // kind of a TIME calendar task: a week (CW with hours) or a month (days)
    public enum CalType { unset, weekly, monthly }
}
