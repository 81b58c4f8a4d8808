/* Stand-in for the game's player (Game.exe), which cannot run here. A native executable, so that
   the launcher finds it by the process name "Game". It says that it started and runs until ended. */
#include <stdio.h>
#include <unistd.h>

int main(void)
{
    printf("Game started\n");
    fflush(stdout);
    for (;;)
    {
        pause();
    }
}
