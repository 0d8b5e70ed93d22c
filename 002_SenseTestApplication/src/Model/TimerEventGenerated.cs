/*
 * Defines a handler signature that receives a sender and a boolean status.
 */
namespace SenseTestApplication.Model
{
    public delegate void TimerEventGenerated(object sender, bool status);
}
