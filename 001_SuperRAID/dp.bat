diskpart /s script.txt
