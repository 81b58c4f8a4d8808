<?php // not for the game folder
